// Test helper: the company server stand-in started in-process on a free loopback port, with the
// app's server setting pointed at it; a test may hand it a changed copy of the seed data.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using SaisieFrais.Server;

namespace APPSaisieFrais.Tests
{
    public sealed class ServerFixture : IDisposable
    {
        public CompanyServer Server { get; }

        public ServerFixture(Func<string, string> changeData = null)
        {
            string dataFile = CompanyServer.DefaultDataFile;
            if (changeData != null)
            {
                dataFile = Path.Combine(Path.GetTempPath(), "saisiefrais-data-" + Guid.NewGuid().ToString("N") + ".json");
                File.WriteAllText(dataFile, changeData(File.ReadAllText(CompanyServer.DefaultDataFile)));
            }
            Server = new CompanyServer(dataFile);
            Server.Start(FreePort());
            Environment.SetEnvironmentVariable("SAISIEFRAIS_SERVER_URL", Server.BaseUrl);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose() => Server.Dispose();
    }
}
