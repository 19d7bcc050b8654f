/*
 * Application startup that initializes the application context, the theme, logging, configuration
 * and the direct connect interface in sequence. It shows an about view as a splash screen on a
 * separate STA thread and updates its progress text between steps. It keeps the splash up until at
 * least 2 seconds have passed, then closes it and aborts its thread. Errors are logged rather than
 * stopping startup.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Threading;
using LORRIVEX.Framework.UI.ViewModels;
using LORRIVEX.Framework.UI.WPF.Views;
using LORRIVEX.Logging;
using LORRIVEX.Logging.Windows;
using WPF = System.Windows;
using DevEx = DevExpress.Xpf;

namespace FenreNia.Connect_Configurator
{
    public partial class App : WPF::Application
    {
        private IAboutViewModel _aboutModel;
        private AboutView _aboutView;
        private Thread _splashThread;

        /// <summary>
        /// The context must be initialized before ShowAboutView, which passes
        /// ApplicationContext.Instance to the about view model; each CurrentText assignment needs
        /// the model that ShowAboutView creates.
        /// </summary>
        private void OnStartup(object sender, WPF::StartupEventArgs e)
        {
            try
            {
                var sw = new Stopwatch();
                sw.Start();
                ApplicationContext.Instance.Initialize();

                try
                {
                    DevEx::Core.ThemeManager.ApplicationThemeName = DevEx::Core.Theme.MetropolisLight.Name;
                    DevEx::Core.ThemeManager.EnableDPICorrection = true;
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("Error setting the application theme", ex);
                }

                ShowAboutView();

                _aboutModel.CurrentText = "Initialize logging";
                ApplicationLogger.InitializeLogging(new Log4NetLogger(), true);
                ApplicationLogger.LogDebug("Logging initialized");

                _aboutModel.CurrentText = "Initialize configuration";
                DirectConnectConfiguratorConfiguration.Initialize();

                _aboutModel.CurrentText = "Initialize interface";
                try
                {
                    DirectConnectInterface.Instance.InitializeInterface();
                }
                catch (AggregateException aggregateException)
                {
                    aggregateException.Handle(
                        ex =>
                        {
                            ApplicationLogger.LogError("", ex);
                            return true;
                        }
                    );
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                }
                finally
                {
                    // Sets a minimum splash time: if initialization took 700 ms, this loop sleeps
                    // in 5 ms steps for about 1300 ms more.
                    while (sw.ElapsedMilliseconds < 2000)
                    {
                        Thread.Sleep(5);
                    }

                    if (_aboutView != null)
                    {
                        _aboutView.CloseView();
                    }

                    if (_splashThread != null)
                    {
                        // The splash thread is a foreground thread, so it is aborted here;
                        // ThreadStart catches the resulting ThreadAbortException.
                        _splashThread.Abort();
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("Error in OnStartup method", ex);
            }
        }

        private void ShowAboutView()
        {
            _aboutModel = new AboutViewModel(ApplicationContext.Instance, true);

            // A foreground thread keeps the process alive until it ends.
            _splashThread = new Thread(ThreadStart)
            {
                IsBackground = false
            };

            // WPF windows require a single-threaded apartment thread.
            _splashThread.SetApartmentState(ApartmentState.STA);
            _splashThread.Start();
        }

        private void ThreadStart()
        {
            try
            {
                _aboutView = new AboutView(_aboutModel);
                _aboutView.ShowDialog();

                // Once the dialog returns, this runs a dispatcher loop on the splash thread until
                // the thread is aborted.
                Dispatcher.Run();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception)
            {
            }
        }
    }
}
