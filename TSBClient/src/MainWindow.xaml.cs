using System;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using TSBClasses;
using TSBClient.ConfigMgr;
using TSBClient.RemoteClient;
using TSBClient.Windows;

namespace TSBClient
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml: picks a client, opens the remote session to it, shows
    /// its shots and sends the mouse, keys, messages and button commands.
    /// </summary>
    public partial class MainWindow : Window
    {
        private TSBConnectionInfo _pickedInfo;
        private TCPClient _client;
        private string _authenticator = string.Empty;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void BtPick_Click(object sender, RoutedEventArgs e)
        {
            var picker = new ClientPicker { Owner = this };
            picker.ShowDialog();
            if (picker.PickedInfo != null)
            {
                _pickedInfo = picker.PickedInfo;
                TbClient.Text = _pickedInfo.OSDComputerName + " (" + _pickedInfo.IP + ")";
                BtConnect.IsEnabled = true;
            }
            picker.Close();
        }

        private void BtConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!int.TryParse(TbPort.Text, out int port))
            {
                TbStatus.Text = "The port must be a number.";
                return;
            }

            _client?.Disconnect();
            _authenticator = PbAuthenticator.Password;
            _client = new TCPClient(_authenticator);
            _client.NewShot += Client_NewShot;
            _client.ClientFailed += Client_ClientFailed;
            TbStatus.Text = string.Empty;

            var client = _client;
            string server = _pickedInfo.IP;
            Task.Run(() =>
            {
                try
                {
                    client.Connect(server, port);
                }
                catch (Exception ex)
                {
                    ShowStatus(ex.Message);
                }
            });
        }

        private void Client_NewShot(object sender, ShotEvent e)
        {
            using (var stream = new MemoryStream())
            {
                e.Shot.Image.Save(stream, ImageFormat.Png);
                stream.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                Dispatcher.BeginInvoke(new Action(() => ShotImage.Source = image));
            }
        }

        /// <summary>
        /// The first failure of the current client ends its session; later failures of that client are dropped.
        /// </summary>
        private void Client_ClientFailed(object sender, ClientFailureEvent e)
        {
            var client = (TCPClient)sender;
            if (Interlocked.CompareExchange(ref _client, null, client) != client)
            {
                return;
            }

            client.Disconnect();
            ShowStatus(string.IsNullOrEmpty(e.Message) ? "The connection was closed." : e.Message);
        }

        private void ShowStatus(string message)
        {
            Dispatcher.BeginInvoke(new Action(() => TbStatus.Text = message));
        }

        /// <summary>
        /// Queues a command for the connected client, carrying the authenticator.
        /// </summary>
        private void Send(TSBCommand command)
        {
            if (_client == null)
            {
                return;
            }

            command.Auth = _authenticator;
            _client.Commands.Add(command);
        }

        private void SendMouse(MouseEventType type, MouseEventArgs e, double amount = 0)
        {
            Point position = e.GetPosition(ShotImage);
            Send(new TSBCommand
            {
                CmdType = CommandType.MouseEvent,
                MouseEvent = new MouseEvent
                {
                    MouseEventType = type,
                    XPos = position.X / ShotImage.ActualWidth,
                    YPos = position.Y / ShotImage.ActualHeight,
                    Amount = amount
                }
            });
        }

        private void ShotImage_MouseMove(object sender, MouseEventArgs e)
        {
            SendMouse(MouseEventType.MouseMove, e);
        }

        private void ShotImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShotBorder.Focus();
            SendMouse(MouseEventType.MouseLeftDown, e);
        }

        private void ShotImage_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendMouse(MouseEventType.MouseLeftUp, e);
        }

        private void ShotImage_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            ShotBorder.Focus();
            SendMouse(MouseEventType.MouseRightDown, e);
        }

        private void ShotImage_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            SendMouse(MouseEventType.MouseRightUp, e);
        }

        private void ShotImage_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            SendMouse(MouseEventType.MouseWheel, e, Math.Max(-1.0, Math.Min(1.0, e.Delta / 120.0)));
        }

        private void ShotBorder_TextInput(object sender, TextCompositionEventArgs e)
        {
            foreach (char key in e.Text)
            {
                Send(new TSBCommand
                {
                    CmdType = CommandType.KeyStroke,
                    TextMessage = new TextMessage { key = key }
                });
            }
        }

        private void BtSend_Click(object sender, RoutedEventArgs e)
        {
            Send(new TSBCommand
            {
                CmdType = CommandType.TextMessage,
                TextMessage = new TextMessage { Text = TbMessage.Text }
            });
            TbMessage.Clear();
        }

        private void BtCommand_Click(object sender, RoutedEventArgs e)
        {
            Send(new TSBCommand
            {
                CmdType = CommandType.ButtonCommand,
                BtCmd = (ButtonCommand)Enum.Parse(typeof(ButtonCommand), ((Button)sender).Tag.ToString())
            });
        }

        private void MainWnd_Closed(object sender, EventArgs e)
        {
            _client?.Disconnect();
        }
    }
}
