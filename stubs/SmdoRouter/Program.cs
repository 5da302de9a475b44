/*
 * Stand-in of the SMDO router for tests and local runs: starts SmdoRouterServer from the command line.
 *   mono SmdoRouter.exe [--urls http://127.0.0.1:8280/] [--data DIR] [--persist]
 * --data defaults to the Data folder beside the exe; --persist keeps packages in DIR/store.
 * Runs until Ctrl+C (or the process is ended).
 */
using System;
using System.IO;
using System.Threading;

namespace SmdoRouter
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string urls = "http://127.0.0.1:8280/";
            string dataFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            bool persist = false;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--urls" && i + 1 < args.Length)
                    urls = args[++i];
                else if (args[i] == "--data" && i + 1 < args.Length)
                    dataFolder = args[++i];
                else if (args[i] == "--persist")
                    persist = true;
                else
                {
                    Console.Error.WriteLine("usage: SmdoRouter.exe [--urls http://127.0.0.1:PORT/] [--data DIR] [--persist]");
                    return 2;
                }
            }

            using (var server = new SmdoRouterServer(urls, Path.GetFullPath(dataFolder), persist))
            {
                server.Log = Console.Out;
                server.Start();
                Console.WriteLine("SMDO router stand-in: AIS_MV_URL = " + server.ApiUrl + ", data = " + Path.GetFullPath(dataFolder) + (persist ? " (persisted)" : ""));
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                stop.WaitOne();
            }
            return 0;
        }
    }
}
