using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using TSBClasses;
using TSBClient.RemoteClient;
using TsbServer;
using Xunit;

namespace TSBackground.Tests
{
    public class RemoteSessionTests : IDisposable
    {
        private const string _authenticator = "Session password";
        private static readonly TimeSpan _timeout = TimeSpan.FromSeconds(10);
        private readonly SessionServer _server = new SessionServer(0, _authenticator);
        private readonly BlockingCollection<TSBCommand> _received = new BlockingCollection<TSBCommand>();

        public RemoteSessionTests()
        {
            _server.CommandReceived += (sender, command) => _received.Add(command);
            _server.Start();
        }

        public void Dispose()
        {
            _server.Stop();
        }

        [Fact]
        public void SessionSendsKeyboardLayoutGetsShotAndCarriesMouseEvent()
        {
            var client = new TCPClient(_authenticator);
            var shots = new BlockingCollection<ShotData>();
            client.NewShot += (sender, e) => shots.Add(e.Shot);
            client.Connect("127.0.0.1", _server.Port);
            try
            {
                Assert.True(_received.TryTake(out TSBCommand layout, _timeout));
                Assert.Equal(CommandType.RunCommand, layout.CmdType);
                Assert.Equal("Wpeutil", layout.RunCmd.Exe);
                Assert.Equal("SetKeyboardLayout 0409:00000409", layout.RunCmd.Argument);
                Assert.Equal(_authenticator, layout.Auth);

                Assert.True(shots.TryTake(out ShotData shot, _timeout));
                Assert.Equal(shot.Width, shot.Image.Width);
                Assert.Equal(shot.Height, shot.Image.Height);

                client.Commands.Add(new TSBCommand
                {
                    CmdType = CommandType.MouseEvent,
                    MouseEvent = new MouseEvent { MouseEventType = MouseEventType.MouseLeftDown, XPos = 0.5, YPos = 0.25, Amount = 0 },
                    Auth = _authenticator
                });
                Assert.True(_received.TryTake(out TSBCommand mouse, _timeout));
                Assert.Equal(CommandType.MouseEvent, mouse.CmdType);
                Assert.Equal(MouseEventType.MouseLeftDown, mouse.MouseEvent.MouseEventType);
                Assert.Equal(0.5, mouse.MouseEvent.XPos);
                Assert.Equal(0.25, mouse.MouseEvent.YPos);
                Assert.True(shots.TryTake(out ShotData second, _timeout));
                Assert.Equal(second.Width, second.Image.Width);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void CommandUnderAnotherAuthenticatorEndsTheSession()
        {
            var client = new TCPClient("Another password");
            var failed = new ManualResetEventSlim();
            client.ClientFailed += (sender, e) => failed.Set();
            client.NewShot += (sender, e) => { };
            client.Connect("127.0.0.1", _server.Port);
            try
            {
                Assert.True(failed.Wait(_timeout));
                Assert.Empty(_received);
            }
            finally
            {
                client.Disconnect();
            }
        }

        [Fact]
        public void AnswerOfAnotherTypeIsRefusedBeforeItIsBuilt()
        {
            var peer = new TcpListener(IPAddress.Loopback, 0);
            peer.Start();
            var client = new TCPClient(_authenticator);
            var failures = new BlockingCollection<string>();
            client.ClientFailed += (sender, e) => failures.Add(e.Message);
            client.NewShot += (sender, e) => { };
            client.Connect("127.0.0.1", ((IPEndPoint)peer.LocalEndpoint).Port);
            try
            {
                using (TcpClient answer = peer.AcceptTcpClient())
                {
                    new BinaryFormatter().Serialize(answer.GetStream(), new TSBCommand());
                    Assert.True(failures.TryTake(out string message, _timeout));
                    Assert.Contains("TSBClasses.TSBCommand", message);
                }
            }
            finally
            {
                client.Disconnect();
                peer.Stop();
            }
        }
    }
}
