/*
 * One instance is shared by every test class in the "service" collection: xUnit builds it before
 * the first test and disposes it after the last. The constructor copies the Data folder beside the
 * test assembly into a new temp folder, takes two free ports, starts the server on them,
 * initializes the configurator settings and points the interface at the main port. Tests that move
 * the port call PointAt to return, and Dispose does the same before stopping the server and
 * deleting the copy.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using DirectConnectService;
using Xunit;

namespace FenreNia.Connect_Configurator.Tests
{
    /// <summary>
    /// Runs the stand-in service on free loopback ports over a copy of its data, and points the
    /// configurator's settings and interface at it, as App.OnStartup does.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly DirectConnectServer _server;

        public ServiceFixture()
        {
            // A Guid in the name gives each run its own copy, so the server's writes never reach
            // the Data folder beside the assembly.
            DataFolder = Path.Combine(Path.GetTempPath(), "DirectConnectService-" + Guid.NewGuid());
            CopyFolder(Path.Combine(Path.GetDirectoryName(typeof(ServiceFixture).Assembly.Location), "Data"), DataFolder);
            Port = FreePort();
            MobilePort = FreePort();
            _server = new DirectConnectServer(Port, MobilePort, DataFolder);
            _server.Start();

            // Initialize comes before PointAt, which writes host and port into
            // DirectConnectConfiguratorConfiguration.Instance.
            DirectConnectConfiguratorConfiguration.Initialize();
            PointAt(Port);
        }

        public string DataFolder { get; private set; }
        public int Port { get; private set; }
        public int MobilePort { get; private set; }

        /// <summary>
        /// Sets the configured port and makes a fresh connection with it.
        /// </summary>
        public void PointAt(int port)
        {
            DirectConnectConfiguratorConfiguration.Instance.ServiceSlotRemoteLocation = "localhost";
            DirectConnectConfiguratorConfiguration.Instance.ServiceSlotPort = port;
            // The interface is reinitialized only after both settings are set, so the new
            // connection uses this host and port.
            DirectConnectInterface.Instance.InitializeInterface();
        }

        public static int FreePort()
        {
            // Port 0 makes the system pick a free port; stopping the listener releases it for a
            // server to bind, though another process could take it in between.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            // Put the settings back on the main port before the server stops, then delete the copy
            // only after the server has stopped.
            PointAt(Port);
            _server.Stop();
            Directory.Delete(DataFolder, true);
        }

        /// <summary>
        /// Copies files first, then each subfolder by recursion; the target is always new, so
        /// File.Copy meets no existing file.
        /// </summary>
        private static void CopyFolder(string source, string target)
        {
            Directory.CreateDirectory(target);
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(target, Path.GetFileName(file)));
            }
            foreach (var folder in Directory.GetDirectories(source))
            {
                CopyFolder(folder, Path.Combine(target, Path.GetFileName(folder)));
            }
        }
    }

    [CollectionDefinition("service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
