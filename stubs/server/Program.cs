// Stand-in for the product's web API server (console start); not the product's server.
// Usage: dotnet WebStub.dll [port|0] [dataDir]. Prints the base URL as the first line of stdout, then serves
// until Ctrl+C / SIGTERM.
using System;
using System.Threading;

namespace WebStub
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 0;
            if (args.Length > 0 && !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: WebStub [port|0] [dataDir]");
                return 2;
            }
            string dataDir = args.Length > 1 ? args[1] : null;
            using (var server = Server.Start(port, dataDir))
            {
                Console.WriteLine(server.BaseUrl);
                Console.Out.Flush();
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
                stop.Wait();
            }
            return 0;
        }
    }
}
