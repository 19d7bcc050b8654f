/*
 * Runs the startup steps that need no WPF and reads the log as the diagnostics view does, then
 * checks the About model against ApplicationContext.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LORRIVEX.Framework.UI.ViewModels;
using LORRIVEX.Framework.UI.ViewModels.Diagnostics;
using LORRIVEX.Logging;
using LORRIVEX.Logging.Windows;
using Xunit;

namespace FenreNia.Connect_Configurator.Tests
{
    [Collection("service")]
    public class StartupTests
    {
        private readonly ServiceFixture _service;

        public StartupTests(ServiceFixture service)
        {
            _service = service;
        }

        /// <summary>
        /// The steps of App.OnStartup that run without WPF, then the log read as DiagnosticsView
        /// reads it.
        /// </summary>
        [Fact]
        public void StartupLogsTheConnectionWhereTheDiagnosticsViewReadsIt()
        {
            // Diagnostics.xml ships beside the program; under the test host the entry assembly
            // is the host.
            var entryFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            // Overwrite is on, so a Diagnostics.xml left by an earlier run does not make the copy
            // throw.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(StartupTests).Assembly.Location), "Diagnostics.xml"), Path.Combine(entryFolder, "Diagnostics.xml"), true);
            // The log is read from the application's Diagnostics folder under the roaming AppData
            // folder.
            var logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GAT", "FenreNia.Connect_Configurator", "Diagnostics");
            var about = new AboutViewModel(ApplicationContext.Instance, true);

            about.CurrentText = "Initialize logging";
            ApplicationLogger.InitializeLogging(new Log4NetLogger(), true);
            // A Guid makes the marker unique, so lines from earlier runs in the same log cannot
            // match it.
            var marker = "Start-up test " + Guid.NewGuid();
            ApplicationLogger.LogDebug(marker);
            about.CurrentText = "Initialize interface";
            _service.PointAt(_service.Port);

            var lines = new LogViewModel(Path.Combine(entryFolder, "Diagnostics.xml"), logFolder).Lines.ToList();
            // FindLastIndex takes the newest marker line, and Skip then keeps only lines written
            // from the marker on.
            var markerLine = lines.FindLastIndex(x => x.EndsWith(marker));
            Assert.True(markerLine >= 0);
            // The reopen message must come at or after the marker, which ties it to this test's
            // PointAt rather than to an earlier start.
            Assert.Contains(lines.Skip(markerLine), x => x.EndsWith("The connection to the DC interface has been (re)opened"));
        }

        [Fact]
        public void AboutShowsTheApplicationContext()
        {
            var about = new AboutViewModel(ApplicationContext.Instance, false, "");

            Assert.Equal("GAT DIRECT.Connect Configurator", about.ApplicationName);
            Assert.Equal(ApplicationContext.Instance.CurrentVersion, about.Version);
            // Only the dates are compared, so a difference in time of day cannot fail the test.
            Assert.Equal(ApplicationContext.Instance.ReleaseDate.Date, about.ReleaseDate.Date);
        }
    }
}
