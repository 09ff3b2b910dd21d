// Stand-in for the company's server: command-line host. Runs one CompanyServer until it is
// stopped (Ctrl+C / SIGINT or SIGTERM); standard input is never read, so it can run in the background.
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;

namespace SaisieFrais.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = DefaultPort();
            string dataFile = CompanyServer.DefaultDataFile;

            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--port":
                        if (i + 1 >= args.Length || !int.TryParse(args[++i], NumberStyles.Integer, CultureInfo.InvariantCulture, out port) || port <= 0 || port > 65535)
                            return Usage("--port needs a port number");
                        break;
                    case "--data":
                        if (i + 1 >= args.Length) return Usage("--data needs a file path");
                        dataFile = args[++i];
                        break;
                    case "-h":
                    case "--help":
                        Usage(null);
                        return 0;
                    default:
                        return Usage("unknown argument " + args[i]);
                }
            }

            using (var stop = new ManualResetEvent(false))
            using (var server = new CompanyServer(dataFile))
            {
                Console.CancelKeyPress += (sender, e) =>
                {
                    e.Cancel = true;
                    stop.Set();
                };
                // SIGTERM (kill): stop cleanly instead of letting the runtime tear the process down.
                using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, context =>
                {
                    context.Cancel = true;
                    stop.Set();
                });

                server.Start(port);
                Console.WriteLine("server listening on " + server.BaseUrl);
                Console.Out.Flush();
                stop.WaitOne();
            }
            return 0;
        }

        /// <summary>The port of SAISIEFRAIS_SERVER_URL when it has one, else 5080.</summary>
        private static int DefaultPort()
        {
            string url = Environment.GetEnvironmentVariable("SAISIEFRAIS_SERVER_URL");
            Uri uri;
            if (!string.IsNullOrWhiteSpace(url) && Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri) && !uri.IsDefaultPort && uri.Port > 0)
                return uri.Port;
            return 5080;
        }

        private static int Usage(string error)
        {
            if (error != null) Console.Error.WriteLine("error: " + error);
            Console.Error.WriteLine("usage: SaisieFrais.Server [--port N] [--data PATH]");
            return error == null ? 0 : 2;
        }
    }
}
