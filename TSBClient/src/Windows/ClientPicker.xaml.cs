/*
 * Dialog for picking one device from the connection records that ConfigMgrManager returns. The
 * site server name is read from and saved to the current user's registry, and a saved non-empty
 * name triggers a refresh during construction. Each refresh opens a new manager, fills the grid
 * and disconnects again. The chosen row is exposed through PickedInfo.
 */
using System;
using System.Windows;
using System.Windows.Input;
using TSBClient.ConfigMgr;

namespace TSBClient.Windows
{
    /// <summary>
    /// Interaction logic for ClientPicker.xaml
    /// </summary>
    public partial class ClientPicker : Window
    {
        /// <summary>
        /// Set only while a refresh runs; its finally block clears it again.
        /// </summary>
        private ConfigMgrManager _cm;
        public TSBConnectionInfo PickedInfo { get; set; }

        public ClientPicker()
        {
            InitializeComponent();
            ReadSiteServerFromReg();
            if (!string.IsNullOrEmpty(TbSiteServer.Text))
            {
                // Null event args are fine because the handler never reads them.
                BtRefresh_Click(this, null);
            }
        }
        private void BtCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
        private void BtRefresh_Click(object sender, RoutedEventArgs e)
        {
            // The literal text "SiteServer" is treated the same as an empty box.
            if (string.IsNullOrEmpty(TbSiteServer.Text) || TbSiteServer.Text.Equals("SiteServer"))
                return;
            var cursor = Cursor;
            Cursor = Cursors.Wait;
            BtPick.IsEnabled = false;
            InfoGrid.ItemsSource = null;
            try
            {
                _cm = new ConfigMgrManager(TbSiteServer.Text);
                InfoGrid.ItemsSource = _cm.GetConnectionInfo();
                // Saved only when connecting and querying did not throw, so a server name that
                // fails to connect is not stored.
                SaveSiteServerToReg();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // Each refresh has its own connection, which also means the manager's resource
                // block list starts empty every time.
                _cm?.Disconnect();
                _cm = null;
            }
            Cursor = cursor;
        }
        private void InfoGrid_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Deselecting does not disable the button again; only a refresh does that.
            if (InfoGrid.SelectedItem is TSBConnectionInfo)
                BtPick.IsEnabled = true;
        }
        private void BtPick_Click(object sender, RoutedEventArgs e)
        {
            TSBConnectionInfo info = InfoGrid.SelectedItem as TSBConnectionInfo;
            if (info != null)
                PickedInfo = info;
            // Hides rather than closes, and leaves PickedInfo unchanged when no row is selected.
            Hide();
        }
        private void SaveSiteServerToReg()
        {
            try
            {
                using (var reg = Microsoft.Win32.Registry.CurrentUser.CreateSubKey("Software\\Obnotro\\TSBackground", true))
                {
                    reg.SetValue("SiteServer", TbSiteServer.Text);
                }
            }
            catch
            {
            }
        }
        private void ReadSiteServerFromReg()
        {
            try
            {
                using (var reg = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Obnotro\\TSBackground", false))
                {
                    // When the key does not exist, OpenSubKey returns null and this line throws,
                    // so the empty catch leaves the text box as it was.
                    object obj = reg.GetValue("SiteServer");
                    if (obj != null)
                    {
                        TbSiteServer.Text = obj.ToString();
                    }
                }
            }
            catch
            {
            }
        }

    }
}
