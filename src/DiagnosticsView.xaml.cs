/*
 * Window that, on its first Loaded event, builds a LogViewer from a Diagnostics.xml file beside
 * the executable and a log folder under the user's roaming application data, then places it in
 * uiDiagnostics. For an entry assembly named X the folder is the ApplicationData path plus
 * GAT\X\Diagnostics\, created if absent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using LORRIVEX.Framework.UI.ViewModels.Diagnostics;
using System.IO;
using System.Reflection;
using LORRIVEX.Framework.UI.ViewModels.Diagnostics.Interfaces;
using LORRIVEX.Framework.UI.WPF.Diagnostics;
using LORRIVEX.Framework.Helpers;
using LORRIVEX.Logging;

namespace FenreNia.Connect_Configurator
{
    public partial class DiagnosticsView : Window
    {
        private LogViewer _control;
        public DiagnosticsView()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skips the build when a viewer already exists, so a repeated Loaded event doesn't
                // add a second one.
                if (_control == null)
                {
                    // Get the logging configuration file.  
                    var configFile = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), "Diagnostics.xml");
                    // Get the folder where the log files are located
                    var appDataFolder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"GAT\" + Assembly.GetEntryAssembly().GetName().Name + @"\Diagnostics\");
                    // Initialize the LogViewModel
                    ILogViewModel model = new LogViewModel(configFile, appDataFolder);

                    // Do we need to create the appData sub-directory
                    if (!Directory.Exists(appDataFolder))
                        Directory.CreateDirectory(appDataFolder);

                    // Create the LogViewer
                    _control = new LogViewer(model, null);
                    uiDiagnostics.Children.Add(_control);
                }
            }
            catch (Exception ex)
            {
                // Logged with an empty message; if the failure came before _control was set, the
                // next Loaded event tries again.
                ApplicationLogger.LogError("", ex);
            }
        }
    }
}
