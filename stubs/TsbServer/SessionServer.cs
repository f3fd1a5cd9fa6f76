// Stand-in for the remote side of a TSBClient session, which this code base does not hold: reads
// each encrypted command and answers it with an encrypted shot of a blank bitmap.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TSBClasses;
using TSBClasses.CustomSerializer;

namespace TsbServer
{
    public class SessionServer
    {
        private const int _shotWidth = 640;
        private const int _shotHeight = 480;
        private readonly TcpListener _listener;
        private readonly byte[] _key;
        private readonly byte[] _iv;

        /// <summary>
        /// Raised for each command read, on the connection's thread.
        /// </summary>
        public event EventHandler<TSBCommand> CommandReceived;

        /// <summary>
        /// Port 0 takes a free port; Port tells which once started.
        /// </summary>
        public SessionServer(int port, string authenticator)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            // Derived as TCPClient derives them, with its salt placeholder as it is.
            var salt = new byte[14];
            var pdb = new Rfc2898DeriveBytes(authenticator, salt, 1000);
            _key = pdb.GetBytes(256 / 8);
            _iv = pdb.GetBytes(128 / 8);
        }

        public int Port
        {
            get { return ((IPEndPoint)_listener.LocalEndpoint).Port; }
        }

        public void Start()
        {
            _listener.Start();
            Task.Run(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = _listener.AcceptTcpClient();
                        Task.Run(() => Serve(client));
                    }
                }
                catch (SocketException)
                {
                    // Stop ends the listener.
                }
            });
        }

        public void Stop()
        {
            _listener.Stop();
        }

        /// <summary>
        /// Reads commands until the connection ends or a command can't be decrypted.
        /// </summary>
        private void Serve(TcpClient client)
        {
            // Only the wrapper and the command it carries are read from the network.
            var formatter = new BinaryFormatter
            {
                Binder = new SessionBinder(typeof(CryptoWrapper), typeof(TSBCommand), typeof(CommandType), typeof(MouseEvent), typeof(MouseEventType),
                    typeof(TextMessage), typeof(ButtonCommand), typeof(RunCommand))
            };
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        var wrapper = (CryptoWrapper)formatter.Deserialize(stream);
                        var command = (TSBCommand)Decrypt(wrapper, formatter);
                        CommandReceived?.Invoke(this, command);

                        var shot = new ShotData { Width = _shotWidth, Height = _shotHeight, Image = new Bitmap(_shotWidth, _shotHeight), IsUpdate = true };
                        formatter.Serialize(stream, Encrypt(shot, formatter));
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Connection ended: " + ex.Message);
                }
            }
        }

        private object Decrypt(CryptoWrapper wrapper, BinaryFormatter formatter)
        {
            byte[] data = Convert.FromBase64String(wrapper.Data);
            using (var aes = new AesCryptoServiceProvider())
            using (var decryptor = aes.CreateDecryptor(_key, _iv))
            using (var plain = new MemoryStream(decryptor.TransformFinalBlock(data, 0, data.Length)))
            {
                return formatter.Deserialize(plain);
            }
        }

        private CryptoWrapper Encrypt(object graph, BinaryFormatter formatter)
        {
            using (var aes = new AesCryptoServiceProvider())
            using (var encryptor = aes.CreateEncryptor(_key, _iv))
            using (var buffer = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(buffer, encryptor, CryptoStreamMode.Write))
                {
                    formatter.Serialize(cryptoStream, graph);
                }
                return new CryptoWrapper { Data = Convert.ToBase64String(buffer.ToArray()) };
            }
        }
    }
}
