/*
 * Talks to a remote endpoint over one TCP connection: queued TSBCommand objects go out, and
 * ShotData objects come back and are raised as NewShot events. Each message is a
 * BinaryFormatter-serialized CryptoWrapper whose Data is the Base64 of an AES-encrypted,
 * BinaryFormatter-serialized payload. The AES key and IV are derived from the authenticator
 * string. Connect starts a writer task, then after one second a reader task, then a five-second
 * watchdog, and these share the TcpClient and the _running flag. Errors inside the reader and
 * writer loops are reported through ClientFailed rather than thrown.
 */
using System;
using System.Collections.Concurrent;
using System.Drawing;
using System.IO;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TSBClasses;
using TSBClasses.CustomSerializer;

namespace TSBClient.RemoteClient
{
    public class TCPClient
    {
        /// <summary>
        /// Drained by the writer task, whose Take blocks until something is added, so a command is
        /// sent just by adding it here.
        /// </summary>
        public BlockingCollection<TSBCommand> Commands = new BlockingCollection<TSBCommand>(new ConcurrentQueue<TSBCommand>());
        public event EventHandler<ClientFailureEvent> ClientFailed;
        public event EventHandler<ShotEvent> NewShot;
        private readonly string _authenticator = string.Empty;
        private TcpClient _tcpclient;
        private readonly byte[] _key;
        private readonly byte[] _iv;
        /// <summary>
        /// Set by the reader after each shot and cleared by the watchdog; starts true.
        /// </summary>
        private bool _running = true;

        /// <summary>
        /// The authenticator both derives the AES key and IV and fills the Auth field of every
        /// command built here, so the other end needs the same string.
        /// </summary>
        public TCPClient(string authenticator)
        {
            _authenticator = authenticator;
            MakeKeyAndIV(_authenticator, out byte[] key, out byte[] iv);
            _key = key;
            _iv = iv;
        }

        /// <summary>
        /// PBKDF2 with 1000 iterations; key and IV come from one derivation stream, so the first 32
        /// bytes become the key and the next 16 bytes the IV.
        /// </summary>
        private void MakeKeyAndIV(string password, out byte[] key, out byte[] iv)
        {
            var salt = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // salt placeholder
            int kBits = 256; // key requires 128, 192, or 256 bits
            int vBits = 128; // IV requires 128 bits
            var pdb = new Rfc2898DeriveBytes(password, salt, 1000);
            key = pdb.GetBytes(kBits / 8);
            iv = pdb.GetBytes(vBits / 8);
        }

        public void Connect(string server, int port)
        {
            // IPv4 only; Connect blocks, and an unreachable server throws a SocketException to the
            // caller before any task starts.
            _tcpclient = new TcpClient(AddressFamily.InterNetwork);
            _tcpclient.Connect(server, port);

            // The first queued command runs Wpeutil to set the remote keyboard layout to 0409 plus
            // this machine's layout ID, for example "SetKeyboardLayout 0409:00000407" on a machine
            // whose layout ID is 00000407.
            Commands.Add(CreateRunCommand(new RunCommand()
            { Exe = "Wpeutil", Argument = "SetKeyboardLayout 0409:" + Natives.Keyboard.GetLayoutName() }));
            // Write to stream
            WriteStream();
            // listen to answers
            System.Threading.Thread.Sleep(1000);
            ReadStream();
            AutoDisconnect();
        }

        /// <summary>
        /// The reader and writer loops test Connected before each message and stop once it is
        /// false.
        /// </summary>
        public void Disconnect()
        {
            _tcpclient.Close();
        }

        private TSBCommand CreateRunCommand(RunCommand cmd)
        {
            return new TSBCommand()
            {
                CmdType = CommandType.RunCommand,
                RunCmd = cmd,
                Auth = _authenticator
            };
        }

        /// <summary>
        /// Makes one check five seconds after Connect: ClientFailed is raised if _running is
        /// already false, and then the flag is cleared.
        /// </summary>
        private void AutoDisconnect()
        {
            Task.Run(() =>
            {
                System.Threading.Thread.Sleep(5000);
                if (!_running)
                {
                    ClientFailed(this, new ClientFailureEvent());
                }
                _running = false;

            });

        }
        private void ReadStream()
        {
            Task.Run(() =>
            {
                // Anything thrown outside the per-message loop, such as GetStream on a closed
                // client, ends the task without an event.
                try
                {
                    using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
                    {
                        csp.Key = _key;
                        csp.IV = _iv;
                        // Only the wrapper and the shot it carries are read from the network.
                        BinaryFormatter bf = new BinaryFormatter { Binder = new SessionBinder(typeof(CryptoWrapper), typeof(ShotData), typeof(Bitmap)) };
                        using (NetworkStream ns = _tcpclient.GetStream())
                        {
                            while (_tcpclient.Connected)
                            {
                                try
                                {

                                    // Read
                                    CryptoWrapper wrapper = bf.Deserialize(ns) as CryptoWrapper;
                                    // If the object read is not a CryptoWrapper, wrapper is null
                                    // and this line throws into the inner catch.
                                    byte[] buffer = Convert.FromBase64String(wrapper.Data);
                                    using (MemoryStream mstreamD = new MemoryStream(buffer))
                                    {
                                        // A new decryptor for each shot: not every runtime resets a transform after its final block.
                                        using (ICryptoTransform ctD = csp.CreateDecryptor(csp.Key, csp.IV))
                                        using (CryptoStream cstreamD = new CryptoStream(mstreamD, ctD, CryptoStreamMode.Read))
                                        {
                                            // The same formatter, and so the same SessionBinder,
                                            // decodes the decrypted payload.
                                            ShotData shot = bf.Deserialize(cstreamD) as ShotData;
                                            NewShot(this, new ShotEvent() { Shot = shot });
                                            // Marks the connection alive for the watchdog.
                                            _running = true;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A bad message is reported, and the loop keeps reading while
                                    // the socket is still connected.
                                    ClientFailed(this, new ClientFailureEvent() { Message = ex.Message });
                                }
                            }
                            // Reached once the socket is no longer connected; the event carries no
                            // message.
                            ClientFailed(this, new ClientFailureEvent());
                        }
                    }
                }
                catch
                {
                    // Do nothing
                }
            });
        }
        /// <summary>
        /// Mirror image of ReadStream: each command taken from Commands is encrypted, wrapped and
        /// written to the socket.
        /// </summary>
        private void WriteStream()
        {
            Task.Run(() =>
            {
                try
                {
                    using (AesCryptoServiceProvider csp = new AesCryptoServiceProvider())
                    {
                        csp.Key = _key;
                        csp.IV = _iv;
                        using (NetworkStream ns = _tcpclient.GetStream())
                        {
                            BinaryFormatter bf = new BinaryFormatter();
                            while (_tcpclient.Connected)
                            {

                                try
                                {
                                    // Get next command
                                    TSBCommand cmd = Commands.Take();
                                    byte[] buffer = null;
                                    using (MemoryStream mStreamE = new MemoryStream())
                                    {
                                        // A new encryptor for each command: not every runtime resets a transform after its final block.
                                        using (ICryptoTransform ctE = csp.CreateEncryptor(csp.Key, csp.IV))
                                        using (CryptoStream cStreamE = new CryptoStream(mStreamE, ctE, CryptoStreamMode.Write))
                                        {
                                            // The inner using must end before ToArray, because
                                            // disposing the CryptoStream writes the final padded
                                            // block; without it the receiver cannot decrypt the
                                            // payload.
                                            bf.Serialize(cStreamE, cmd);
                                        }
                                        buffer = mStreamE.ToArray();
                                    }
                                    CryptoWrapper wrapper = new CryptoWrapper()
                                    {
                                        Data = Convert.ToBase64String(buffer)
                                    };
                                    // The wrapper itself is written in clear at the outer level;
                                    // only its Data is ciphertext.
                                    bf.Serialize(ns, wrapper);
                                }
                                catch (Exception ex)
                                {
                                    // The failed command is dropped after the event, and the loop
                                    // blocks on Take for the next one.
                                    ClientFailed(this, new ClientFailureEvent() { Message = ex.Message });
                                }
                            }
                        }
                        // Raised after the loop ends, once the socket is no longer connected.
                        ClientFailed(this, new ClientFailureEvent());
                    }
                }
                catch
                {
                    // Do nothing
                }
            });
        }
    }
}
