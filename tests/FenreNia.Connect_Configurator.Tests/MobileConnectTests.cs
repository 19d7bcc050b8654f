/*
 * Tests MainViewModel.TestMobileConnect, which reads the mobile status page at a given host and
 * reports its fields as strings, against both the fixture's server and a second server whose
 * result is not started.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DirectConnectService;
using Xunit;

namespace FenreNia.Connect_Configurator.Tests
{
    [Collection("service")]
    public class MobileConnectTests
    {
        private readonly ServiceFixture _service;

        public MobileConnectTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public async Task TestMobileConnectReadsTheStatusPageAtTheGivenAddress()
        {
            var result = await new MainViewModel().TestMobileConnect("127.0.0.1");

            Assert.True(result.IsStarted);
            // The URL uses the host passed in, not the configured "localhost", together with the
            // fixture's mobile port.
            Assert.Equal("http://127.0.0.1:" + _service.MobilePort + "/MobileConnect/MDGetStatus", result.Url);
            Assert.Equal("False", result.IsLicensed);
            Assert.Equal("0", result.MaxDeviceAmount);
            Assert.Equal("2", result.CurrentDeviceAmount);
            Assert.Contains("Current devices: 2", result.ToString());
        }

        [Fact]
        public async Task TestMobileConnectSaysWhenItIsStopped()
        {
            var port = ServiceFixture.FreePort();
            // A second server on its own free port, given 0 for the mobile port; pointing the
            // interface at it must give a result that is not started.
            var stopped = new DirectConnectServer(port, 0, _service.DataFolder);
            stopped.Start();
            try
            {
                _service.PointAt(port);

                var result = await new MainViewModel().TestMobileConnect("localhost");

                Assert.False(result.IsStarted);
                Assert.Contains("not started", result.ToString());
            }
            finally
            {
                // The shared connection moves back to the fixture's port before this extra server
                // stops, so it is no longer aimed at the server being stopped.
                _service.PointAt(_service.Port);
                stopped.Stop();
            }
        }
    }
}
