// Stand-in for the remote side of a TSBClient session, which this code base does not hold:
// TsbServer.exe <port> <authenticator> listens on 127.0.0.1 and prints each command it reads.
using System;
using TSBClasses.CustomSerializer;

namespace TsbServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine("Usage: TsbServer.exe <port> <authenticator>");
                return 1;
            }

            var server = new SessionServer(port, args[1]);
            server.CommandReceived += (sender, command) => Console.WriteLine(TsbJson.ConvertTypeToJsonString(command));
            server.Start();
            Console.WriteLine($"Listening on 127.0.0.1:{server.Port}; Enter stops.");
            Console.ReadLine();
            server.Stop();
            return 0;
        }
    }
}
