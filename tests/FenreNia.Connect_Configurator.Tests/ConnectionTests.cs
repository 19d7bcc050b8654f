/*
 * Tests of the connection checks in MainViewModel and OptionsViewModel against the shared service.
 * The fixture and its connection serve every class in the "service" collection, so each test that
 * moves the configured port calls PointAt in finally to put host and port back to the fixture's.
 * FreePort returns a port that was free a moment earlier, so nothing is expected to listen there.
 */
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace FenreNia.Connect_Configurator.Tests
{
    [Collection("service")]
    public class ConnectionTests
    {
        private readonly ServiceFixture _service;

        public ConnectionTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task TestConnectionReadsTheServerInformation()
        {
            var model = new MainViewModel();

            Assert.True(await model.TestConnectionAsync(true));
            Assert.True(model.ServiceAvailable);
            Assert.True(model.MobileConnectEnabled);
        }

        [Fact]
        public async Task TestConnectionFailsWhereNothingListens()
        {
            _service.PointAt(ServiceFixture.FreePort());
            try
            {
                var model = new MainViewModel();

                Assert.False(await model.TestConnectionAsync(false));
                Assert.False(model.ServiceAvailable);
            }
            finally
            {
                _service.PointAt(_service.Port);
            }
        }

        [Fact]
        public void OptionsSaveBothValuesToTheSettingsFile()
        {
            // Not the default host, so that the file shows the value set.
            var model = new OptionsViewModel { RemoteLocation = "127.0.0.1", RemotePort = _service.Port };
            try
            {
                // Save writes the settings file, which must hold both the host and the port, each
                // in double quotes.
                Assert.True(model.Save());
                var text = File.ReadAllText(DirectConnectConfiguratorConfiguration.ConfigFileLocation);
                Assert.Contains("\"127.0.0.1\"", text);
                Assert.Contains("\"" + _service.Port + "\"", text);
                Assert.True(model.TestConnection());
            }
            finally
            {
                _service.PointAt(_service.Port);
            }
        }

        [Fact]
        public void OptionsTestConnectionFailsOnAClosedPortAndOnASilentServer()
        {
            var model = new OptionsViewModel { RemotePort = ServiceFixture.FreePort() };
            // Port 0 lets the system choose a free loopback port, which is read back from
            // LocalEndpoint below.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // Nothing listens on the free port, so this check fails straight away.
                Assert.False(model.TestConnection());

                // The silent server accepts but never answers: the response timeout ends the try.
                model.RemotePort = ((IPEndPoint)silent.LocalEndpoint).Port;
                var watch = Stopwatch.StartNew();
                Assert.False(model.TestConnection());
                // The lower bound shows the failure came from waiting for an answer rather than
                // from a refusal; the upper bound shows the wait does end.
                Assert.InRange(watch.ElapsedMilliseconds, 2500, 10000);
            }
            finally
            {
                silent.Stop();
                _service.PointAt(_service.Port);
            }
        }
    }
}
