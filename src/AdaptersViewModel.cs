/*
 * Loads the adapter list from the interface manager, tracks which adapter is selected and fetches
 * that adapter's general and terminal configuration texts for a view to bind to. Background
 * requests run on the thread pool, and changes to the adapter collection and the selection are
 * sent back through the stored dispatcher. Changing SelectedAdapter synchronously clears both
 * configurations, requests them again and then raises SelectedAdapterChanged. A service state
 * event from the application context clears the list and, when its flag is true, reloads it with
 * retries. Dispose detaches that event handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Threading;
using LORRIVEX.Direct.Connect.Commands;
using LORRIVEX.Logging;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// Constructing an instance subscribes it to ApplicationContext.Instance.ServiceStateChanged,
    /// so callers should call Dispose to detach the handler when the view goes away.
    /// </summary>
    public class AdaptersViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Background continuations use this dispatcher to change AvailableAdapters and
        /// SelectedAdapter.
        /// </summary>
        private Dispatcher _dispatcher;
        private bool _disposed;

        private bool _hasGeneralConfiguration;
        private bool _hasTerminalConfiguration;
        private string _generalConfiguration;
        private string _terminalConfiguration;
        private AdapterInfo _selectedAdapter;
        private bool _selectedAdapterHasChanges;
        private bool _processing;
        private bool _adapterSelected;
        private bool _adaptersAvailable;

        /// <summary>
        /// The public setter lets outside code mark pending edits; the SelectedAdapter setter
        /// resets it to false on every selection change.
        /// </summary>
        public bool SelectedAdapterHasChanges
        {
            get { return _selectedAdapterHasChanges; }

            set
            {
                if (_selectedAdapterHasChanges != value)
                {
                    _selectedAdapterHasChanges = value;
                    OnPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised from UpdateSelectedAdapter only after both configuration requests have returned.
        /// </summary>
        public event EventHandler SelectedAdapterChanged;

        /// <summary>
        /// Each operation sets this on entry and clears it in a finally block; it is a single flag,
        /// so it holds whatever the most recent of those writes was.
        /// </summary>
        public bool Processing
        {
            get { return _processing; }

            private set
            {
                if (_processing != value)
                {
                    _processing = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool AdapterSelected
        {
            get { return _adapterSelected; }

            private set
            {
                if (_adapterSelected != value)
                {
                    _adapterSelected = value;
                    OnPropertyChanged();
                    // ShowSelectAdaptersHint is computed from this and AdaptersAvailable, so both
                    // setters announce it as well.
                    OnPropertyChanged("ShowSelectAdaptersHint");
                }
            }
        }

        public bool HasGeneralConfiguration
        {
            get { return _hasGeneralConfiguration; }

            private set
            {
                if (_hasGeneralConfiguration != value)
                {
                    _hasGeneralConfiguration = value;
                    OnPropertyChanged();
                }
            }
        }

        public string GeneralConfiguration
        {
            get { return _generalConfiguration; }

            private set
            {
                if (_generalConfiguration != value)
                {
                    _generalConfiguration = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool HasTerminalConfiguration
        {
            get { return _hasTerminalConfiguration; }

            private set
            {
                if (_hasTerminalConfiguration != value)
                {
                    _hasTerminalConfiguration = value;
                    OnPropertyChanged();
                }
            }
        }

        public string TerminalConfiguration
        {
            get { return _terminalConfiguration; }

            private set
            {
                if (_terminalConfiguration != value)
                {
                    _terminalConfiguration = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool AdaptersAvailable
        {
            get { return _adaptersAvailable; }
            private set
            {
                if (_adaptersAvailable != value)
                {
                    _adaptersAvailable = value;
                    OnPropertyChanged();
                    OnPropertyChanged("ShowSelectAdaptersHint");
                }
            }
        }

        /// <summary>
        /// For example, three adapters listed and none chosen gives true; after a single adapter is
        /// auto-selected it gives false.
        /// </summary>
        public bool ShowSelectAdaptersHint => AdaptersAvailable && !AdapterSelected;

        /// <summary>
        /// Assigned once in the constructor; its contents are cleared and refilled only inside
        /// dispatcher calls.
        /// </summary>
        public ObservableCollection<AdapterInfo> AvailableAdapters { get; private set; }

        public AdapterInfo SelectedAdapter
        {
            get { return _selectedAdapter; }

            set
            {
                // If the value changes...
                if (_selectedAdapter == null || _selectedAdapter != value)
                {
                    // The guard also passes whenever nothing is selected, so assigning null while
                    // the selection is already null still reloads; assigning the same non-null
                    // adapter again does nothing.
                    _selectedAdapter = value;
                    AdapterSelected = _selectedAdapter != null;
                    OnPropertyChanged();
                    // Runs on the caller's thread and sends two blocking requests before
                    // returning.
                    UpdateSelectedAdapter();

                    // Reset after SelectedAdapterChanged handlers have run, so a flag raised by
                    // one of them does not survive the selection change.
                    SelectedAdapterHasChanges = false;
                }
            }
        }

        public AdaptersViewModel(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException(nameof(dispatcher));
            }

            _dispatcher = dispatcher;
            AvailableAdapters = new ObservableCollection<AdapterInfo>();

            // Removed again in Dispose(bool).
            ApplicationContext.Instance.ServiceStateChanged += OnServiceStateChanged;
        }

        ~AdaptersViewModel()
        {
            Dispose(false);
        }

        /// <summary>
        /// Returns an empty dictionary when no adapter is selected, when no response or no
        /// prototype map comes back, or when the request throws. The blocking request runs on the
        /// thread pool.
        /// </summary>
        public async Task<Dictionary<string, string>> GetTerminalPrototypesAsync()
        {
            var retVal = new Dictionary<string, string>();
            GetTerminalConfigurationPrototypesResponse response = null;
            if (SelectedAdapter != null)
            {
                Processing = true;

                var request = new GetTerminalConfigurationPrototypesRequest
                {
                    AdapterName = SelectedAdapter.Name
                };

                try
                {
                    await Task.Run(() =>
                    {
                        response =
                            DirectConnectInterface.Instance.InterfacesManager
                                .SendRequest<GetTerminalConfigurationPrototypesResponse>(request);
                    });

                    if (response?.TerminalPrototypes != null)
                    {
                        retVal = response.TerminalPrototypes;
                    }
                }
                catch (AggregateException aggregateException)
                {
                    // The always-true predicate marks every inner exception as handled, so none of
                    // them is logged here.
                    aggregateException.Handle(x => true);
                }
                catch (Exception ex)
                {
                    ApplicationLogger.LogError("", ex);
                }
                finally
                {
                    Processing = false;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns true when any response object arrives, even one without an adapter list; a null
        /// response or a caught exception leaves it false, which OnServiceStateChanged uses to
        /// decide whether to retry.
        /// </summary>
        public async Task<bool> LoadAdaptersAsync()
        {
            var retVal = false;
            var request = new GetAdaptersRequest();
            GetAdaptersResponse response = null;
            Processing = true;
            try
            {
                // Empties the list before the request so the view shows no stale adapters while it
                // waits.
                await _dispatcher.BeginInvoke(new Action(() =>
                {
                    AvailableAdapters.Clear();
                    AdaptersAvailable = false;
                }));

                await Task.Run(() =>
                {
                    response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetAdaptersResponse>(request);
                });

                await _dispatcher.BeginInvoke(new Action(() =>
                {
                    // Add the new adapters
                    if (response != null)
                    {
                        // Written inside the dispatcher action; awaiting the operation guarantees
                        // it is set before the method returns it.
                        retVal = true;

                        if (response.Adapters != null)
                        {
                            // Cleared again in the same dispatcher call as the adds, so
                            // overlapping loads don't list every adapter twice.
                            AvailableAdapters.Clear();
                            AdaptersAvailable = false;
                            foreach (var ai in response.Adapters)
                            {
                                AvailableAdapters.Add(ai);
                                // Assigned for each adapter, but the setter raises its change
                                // notification only on the first one.
                                AdaptersAvailable = true;
                            }
                        }
                    }
                })
                );

                // If we only have one adapter, automatically select it
                if (AvailableAdapters.Count == 1)
                {
                    // The count is read after the fill operation has completed; setting the
                    // selection through the dispatcher runs the configuration loads on the
                    // dispatcher thread.
                    await _dispatcher.BeginInvoke(new Action(() =>
                    {
                        SelectedAdapter = AvailableAdapters[0];
                    })
                    );
                }
            }
            catch (AggregateException aggregateException)
            {
                aggregateException.Handle(x => true);
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
            finally
            {
                Processing = false;
            }

            return retVal;
        }

        /// <summary>
        /// Blocks the caller for the request. It throws when no response arrives or the result is
        /// missing or unsuccessful, and the exception reaches the caller after Processing is
        /// cleared.
        /// </summary>
        public void SaveGeneralConfiguration(string adapterName, string configuration)
        {
            Processing = true;
            try
            {
                var request = new SetAdapterGeneralConfigurationRequest
                {
                    AdapterName = adapterName,
                    ConfigurationText = configuration
                };

                var response =
                    DirectConnectInterface.Instance.InterfacesManager
                        .SendRequest<SetAdapterGeneralConfigurationResponse>(request);

                if (response == null)
                {
                    throw new Exception("No response received from the server.");
                }

                if (response.Result == null || !response.Result.Successful)
                {
                    // With a null Result the message reads "The server reported an error:
                    // Unknown".
                    throw new Exception(
                        $"The server reported an error: {(response.Result != null ? response.Result.ResultText : "Unknown")}");
                }
            }
            finally
            {
                Processing = false;
            }
        }

        /// <summary>
        /// Same flow as SaveGeneralConfiguration, using the terminal configuration request and
        /// response types.
        /// </summary>
        public void SaveTerminalConfiguration(string adapterName, string configuration)
        {
            Processing = true;
            try
            {
                var request = new SetAdapterTerminalConfigurationRequest
                {
                    AdapterName = adapterName,
                    ConfigurationText = configuration
                };

                var response =
                    DirectConnectInterface.Instance.InterfacesManager
                        .SendRequest<SetAdapterTerminalConfigurationResponse>(request);

                if (response == null)
                {
                    throw new Exception("No response received from the server.");
                }

                if (response.Result == null || !response.Result.Successful)
                {
                    throw new Exception(
                        $"The server reported an error: {(response.Result != null ? response.Result.ResultText : "Unknown")}");
                }
            }
            finally
            {
                Processing = false;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clears both texts and flags first, so a failed load leaves them empty and false rather
        /// than showing the previous adapter's configuration.
        /// </summary>
        private void UpdateSelectedAdapter()
        {
            GeneralConfiguration = string.Empty;
            TerminalConfiguration = string.Empty;
            HasGeneralConfiguration = false;
            HasTerminalConfiguration = false;
            LoadGeneralConfiguration();
            LoadTerminalConfiguration();

            // Raise the event
            if (SelectedAdapterChanged != null)
            {
                SelectedAdapterChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Failures are logged, not thrown; on any failure GeneralConfiguration keeps the empty
        /// value set by UpdateSelectedAdapter.
        /// </summary>
        private void LoadGeneralConfiguration()
        {
            Processing = true;
            try
            {
                if (SelectedAdapter != null)
                {
                    var request = new GetAdapterGeneralConfigurationRequest
                    {
                        AdapterName = SelectedAdapter.Name
                    };

                    var response =
                        DirectConnectInterface.Instance.InterfacesManager
                            .SendRequest<GetAdapterGeneralConfigurationResponse>(request);

                    if (response != null)
                    {
                        if (response.Result != null &&
                            response.Result.Successful)
                        {
                            // A successful response with null text is stored as an empty string.
                            GeneralConfiguration = response.ConfigurationText ?? "";
                        }
                        else
                        {
                            ApplicationLogger.LogError(
                                $"Could not load general configuration: {(response.Result != null ? response.Result.ResultText : "Unknown")}");
                        }
                    }
                    else
                    {
                        ApplicationLogger.LogError("Could not load general configuration. No response received.");
                    }

                    // Whitespace-only text counts as no configuration, so "  " gives false. An
                    // exception skips this line, and the flag stays false from the earlier reset.
                    HasGeneralConfiguration = !string.IsNullOrWhiteSpace(GeneralConfiguration);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
            finally
            {
                Processing = false;
            }
        }

        /// <summary>
        /// Mirrors LoadGeneralConfiguration for the terminal configuration text and flag.
        /// </summary>
        private void LoadTerminalConfiguration()
        {
            Processing = true;
            try
            {
                if (SelectedAdapter != null)
                {
                    var request = new GetAdapterTerminalConfigurationRequest
                    {
                        AdapterName = SelectedAdapter.Name
                    };

                    var response =
                        DirectConnectInterface.Instance.InterfacesManager
                            .SendRequest<GetAdapterTerminalConfigurationResponse>(request);

                    if (response != null)
                    {
                        if (response.Result != null &&
                            response.Result.Successful)
                        {
                            TerminalConfiguration = response.ConfigurationText ?? "";
                        }
                        else
                        {
                            ApplicationLogger.LogError(
                                $"Could not load terminal configuration: {(response.Result != null ? response.Result.ResultText : "Unknown")}");
                        }
                    }
                    else
                    {
                        ApplicationLogger.LogError("Could not load terminal configuration. No response received.");
                    }

                    HasTerminalConfiguration = !string.IsNullOrWhiteSpace(TerminalConfiguration);
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
            finally
            {
                Processing = false;
            }
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs as an async void handler, so exceptions thrown outside the calls it awaits are not
        /// caught here. With e true, it makes up to 15 load attempts while counter counts down from
        /// 15 to 0. It waits 2500 ms after each failed attempt, including the last, so fifteen
        /// failures add 37.5 s of delay.
        /// </summary>
        private async void OnServiceStateChanged(object sender, bool e)
        {
            var success = false;
            var counter = 15;

            if (e)
            {
                await _dispatcher.BeginInvoke(new Action(() =>
                {
                    AvailableAdapters.Clear();
                    AdaptersAvailable = false;
                    // Clearing the selection goes through UpdateSelectedAdapter, which empties
                    // both configurations and raises SelectedAdapterChanged.
                    SelectedAdapter = null;
                }));

                while (!success && counter > 0)
                {
                    counter--;
                    success = await LoadAdaptersAsync();
                    if (!success)
                    {
                        await Task.Delay(2500);
                    }
                }
            }
            else
            {
                await _dispatcher.BeginInvoke(new Action(() =>
                {
                    AvailableAdapters.Clear();
                    AdaptersAvailable = false;
                    SelectedAdapter = null;
                }));
            }
        }

        /// <summary>
        /// Dispose and the finalizer both only detach the service state handler; _disposed makes
        /// every call after the first do nothing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                ApplicationContext.Instance.ServiceStateChanged -= OnServiceStateChanged;

                _disposed = true;
            }
        }
    }
}
