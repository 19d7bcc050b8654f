// Stand-in for the Windows service that the configurator configures: a plain console program
// that answers the configurator's commands from its Data folder. Run it with
//   mono DirectConnectService.exe --port 8239 --mobile-port 8240 [--data FOLDER]
using System;
using System.Threading;

namespace DirectConnectService
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8239;
            int mobilePort = 0;
            string dataFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1]);
                        break;
                    case "--mobile-port":
                        mobilePort = int.Parse(args[i + 1]);
                        break;
                    case "--data":
                        dataFolder = args[i + 1];
                        break;
                    default:
                        Console.Error.WriteLine("Unknown option " + args[i] + "; options: --port N, --mobile-port N (0: Mobile.Connect stopped), --data FOLDER");
                        Environment.Exit(2);
                        break;
                }
            }

            var server = new DirectConnectServer(port, mobilePort, dataFolder);
            server.Start();
            Console.WriteLine("Listening on port " + port + (mobilePort != 0 ? ", Mobile.Connect at " + server.BaseUrl : ", Mobile.Connect stopped") + "; data in " + dataFolder + ". Ctrl+C stops.");

            var stopped = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stopped.Set();
            };
            stopped.WaitOne();
            server.Stop();
        }
    }
}
