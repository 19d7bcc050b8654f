/*
 * Code-behind for the main window, which owns one MainViewModel as its DataContext and drives it
 * from window events and bar-item clicks. On load it brings the window forward and tests the
 * connection, offering the options dialog when the test fails, then shows the adapters panel. A
 * service-state event retests the server after a start and marks it unavailable after a stop.
 * Other handlers swap the content area between adapters and journal and start or stop the service.
 * They also open the options, diagnostics, licensing and about dialogs and run the mobile-connect
 * check, logging or showing errors instead of letting them escape.
 */
namespace FenreNia.Connect_Configurator
{
    using LORRIVEX.Framework.ApplicationContext;
    using LORRIVEX.Framework.Licencing;
    using LORRIVEX.Framework.Licencing.Service;
    using LORRIVEX.Framework.UI.ViewModels;
    using LORRIVEX.Framework.UI.ViewModels.Licencing;
    using LORRIVEX.Framework.UI.WPF;
    using LORRIVEX.Framework.UI.WPF.Licencing;
    using LORRIVEX.Framework.UI.WPF.Views;
    using LORRIVEX.Logging;
    using System;
    using System.Globalization;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Threading;
    using DevExpress.Xpf.Bars;

    public partial class MainWindow : ViewBase
    {
        MainViewModel _model;
        public MainWindow()
        {
            this.InitializeComponent();

            this.Title = ApplicationContext.Instance.ApplicationName;
            ApplicationContext.Instance.CurrentCulture = new CultureInfo("en-US");

            // Both this window and the view model subscribe: the view model tracks ServiceStarted,
            // while this handler retests the connection.
            ApplicationContext.Instance.ServiceStateChanged += OnServiceStateChanged;

            //Business model for this view/UI is the same (data wise).
            _model = new MainViewModel();
            DataContext = _model;
        }

        private async void ViewBase_Loaded(object sender, RoutedEventArgs e)
        {
            // Activation is queued at ContextIdle priority, after pending layout and rendering
            // work, and is awaited so that it happens before the connection test.
            await Dispatcher.BeginInvoke(new Action(() =>
            {
                Activate();
            }), DispatcherPriority.ContextIdle);

            // Awaited, so the adapters view below is shown once the connection test has set
            // ServiceAvailable; ShowAdapters does nothing while it is false.
            await TestConnection(true); //Try it to see if maybe it is alive

            ShowAdapters(null, null);
        }

        /// <summary>
        /// The posted delegate is an async lambda, so awaiting BeginInvoke waits only until that
        /// lambda reaches its first await; the delay and the retest then continue on the
        /// dispatcher.
        /// </summary>
        private async void OnServiceStateChanged(object sender, bool e)
        {
            await Dispatcher.BeginInvoke(new Action(async () =>
            {
                if (e)
                {
                    // Two seconds pass before the retest, which reinitialises the interface and
                    // allows up to ten attempts two seconds apart.
                    await Task.Delay(2000);
                    await _model.TestConnectionAsync(true, 10);
                }
                else
                {
                    _model.ServiceAvailable = false;
                }
            }));
        }

        /// <summary>
        /// A first single attempt runs without reinitialising. If it fails and showDialog is true,
        /// the options dialog opens, and one more attempt with reinitialising follows whatever the
        /// dialog returned. Only that second failure clears ServiceAvailable and shows an error.
        /// BringIntoView runs after any failed first attempt, and any exception clears
        /// ServiceAvailable.
        /// </summary>
        private async Task TestConnection(bool showDialog = true)
        {
            try
            {
                if (!await _model.TestConnectionAsync(false, 1))
                {
                    if (showDialog)
                    {
                        OptionsView optionsWindow = new OptionsView();
                        optionsWindow.Owner = this;
                        optionsWindow.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        optionsWindow.ShowDialog();

                        if (!await _model.TestConnectionAsync(true, 1))
                        {
                            _model.ServiceAvailable = false;
                            MessageBox.Show("The connection to the server could not be established.", "Error",
                                MessageBoxButton.OK, MessageBoxImage.Error);
                        }
                    }
                    BringIntoView();
                }
            }
            catch
            {
                _model.ServiceAvailable = false;
            }
        }

        /// <summary>
        /// Does nothing while ServiceAvailable is false. Otherwise a fresh AdaptersControl replaces
        /// the content on every call, and setting AdaptersVisible makes the view model clear
        /// JournalVisible.
        /// </summary>
        private void ShowAdapters(object sender, ItemClickEventArgs e)
        {
            if (_model.ServiceAvailable)
            {
                uiContent.Content = null;
                uiContent.Content = new AdaptersControl();
                _model.AdaptersVisible = true;
            }
        }

        /// <summary>
        /// Works like ShowAdapters for the journal panel, with the view model clearing
        /// AdaptersVisible.
        /// </summary>
        private void ShowJournal(object sender, ItemClickEventArgs e)
        {
            if (_model.ServiceAvailable)
            {
                uiContent.Content = null;
                uiContent.Content = new JournalControl();
                _model.JournalVisible = true;
            }
        }

        /// <summary>
        /// Failures are logged and shown, and the message adds the inner exception's message on a
        /// second line when there is one.
        /// </summary>
        private void StartService(object sender, ItemClickEventArgs e)
        {
            try
            {
                ApplicationContext.Instance.TryStartService();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                string msg = ex.Message;

                if (ex.InnerException != null)
                {
                    msg += "\n" + ex.InnerException.Message;
                }

                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handles errors the same way as StartService.
        /// </summary>
        private void StopService(object sender, ItemClickEventArgs e)
        {
            try
            {
                ApplicationContext.Instance.TryStopService();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                string msg = ex.Message;

                if (ex.InnerException != null)
                {
                    msg += "\n" + ex.InnerException.Message;
                }

                MessageBox.Show(msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Only an OK result triggers a retest, with reinitialising and up to five attempts. The
        /// adapters panel opens only when the server was unavailable before the dialog, so a panel
        /// already on screen stays as it was.
        /// </summary>
        private async void OpenOptions(object sender, ItemClickEventArgs e)
        {
            OptionsView optionsWindow = new OptionsView();
            bool serviceWasAvailable = _model.ServiceAvailable;

            try
            {
                optionsWindow.Owner = this;
                // ShowDialog returns a nullable bool, and null counts as not confirmed.
                if (optionsWindow.ShowDialog() ?? false)
                {
                    if (!await _model.TestConnectionAsync(true, 5))
                    {
                        _model.ServiceAvailable = false;
                        MessageBox.Show("The connection to the server could not be established.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        _model.ServiceAvailable = true;

                        if (!serviceWasAvailable)
                        {
                            ShowAdapters(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                _model.ServiceAvailable = false;
            }
        }

        private void OpenDiagnostics(object sender, ItemClickEventArgs e)
        {
            DiagnosticsView diagnosticsView = new DiagnosticsView();
            try
            {
                diagnosticsView.Owner = this;
                diagnosticsView.ShowDialog();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
        }

        private void OpenLicencing(object sender, ItemClickEventArgs e)
        {
            try
            {
                // Any exception while building or showing the licence dialog is only logged.
                LicencingManager licencingManager = new LicencingManager(new LicencingService(ApplicationContext.Instance.ApplicationId, "", new DirectConnectLicenseDataAccess(), new DirectConnectLicencingRuntimeAccess(), false));
                LicencingViewModel licencingViewModel = new LicencingViewModel(licencingManager);
                LicenceView licenceView = new LicenceView(licencingViewModel);

                licenceView.ShowDialog();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
        }

        private void OpenAbout(object sender, ItemClickEventArgs e)
        {
            AboutViewModel aboutViewModel = new AboutViewModel(ApplicationContext.Instance, false, "");

            AboutView aboutView = new AboutView(aboutViewModel);

            try
            {
                aboutView.ShowDialog();
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
        }

        /// <summary>
        /// Only a confirmed dialog runs the check. A null result means the server gave no answer,
        /// IsStarted false gives a warning, and a started service shows its result as information.
        /// </summary>
        private async void TestMobileConnect(object sender, ItemClickEventArgs e)
        {
            try
            {
                TestMobileConnectWindow testWindow = new TestMobileConnectWindow { Owner = this };
                bool ? result = testWindow.ShowDialog();
                if (result != null && result.Value)
                {

                    var retVal = await _model.TestMobileConnect(testWindow.IpAddress);
                    if (retVal == null)
                    {
                        MessageBox.Show("Northwind DIRECT.Connect did not return a state of Northwind Mobile.Connect.",
                            "Status", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else if (!retVal.IsStarted)
                    {
                        MessageBox.Show(retVal.ToString(), "Status", MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                    }
                    else
                    {
                        MessageBox.Show(retVal.ToString(), "Status", MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
            }
            catch (AggregateException aex)
            {
                // Handle calls the lambda once per inner exception, so one box with the outer
                // message appears for each of them. Returning true marks every one as handled, so
                // nothing is rethrown.
                aex.Handle(x =>
                {
                    MessageBox.Show("An error happened.\n" + aex.Message, "Status", MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return true;
                });
            }
            catch (Exception ex)
            {

                MessageBox.Show("An error happened.\n" + ex.Message, "Status", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }
    }
}
