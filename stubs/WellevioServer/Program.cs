// Stand-in for the Wellevio servers: started with a data file and a port; prints verify codes as it issues them.
using System;
using System.Threading;

namespace WellevioServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: WellevioServer <data.json> <port> [<latency ms>]");
                return 2;
            }
            using (Server server = Server.Start(Model.LoadFile(args[0]), int.Parse(args[1])))
            {
                if (args.Length > 2) server.Delay = int.Parse(args[2]);
                Console.WriteLine("Wellevio servers on http://" + server.Address + "/ (set http_proxy=http://" + server.Address + " for the phone)");
                new ManualResetEvent(false).WaitOne();
            }
            return 0;
        }
    }
}
