using LORRIVEX.Direct.Connect.Commands;
using LORRIVEX.Logging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// Backs the journal list and the entries of the selected journal. Dispose must be called: the
    /// constructor subscribes to the ApplicationContext singleton, which keeps this instance
    /// reachable until it unsubscribes.
    /// </summary>
    public class JournalViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Changed only inside dispatcher calls, because WPF requires a bound collection to be
        /// modified on the UI thread.
        /// </summary>
        public ObservableCollection<string> Journals { get; private set; }

        public string SelectedJournal
        {
            get
            {
                return _selectedJournal;
            }
            set
            {
                if (_selectedJournal != value)
                {
                    _selectedJournal = value;
                    OnPropertyChanged();

                    // Null or whitespace clears the selection without sending a request; the
                    // previous entries stay shown.
                    if (!String.IsNullOrWhiteSpace(_selectedJournal))
                    {
                        // Not awaited. The setter returns at once and the load finishes later; its
                        // errors are logged inside it.
                        LoadJournalEntries(_selectedJournal);
                    }
                }
            }
        }

        public IEnumerable<JournalEntryItem> JournalEntries
        {
            get { return _journalEntries; }
            private set
            {
                // Raised on every assignment, even when the same reference is set again.
                _journalEntries = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Shared by both loads. If they overlap, whichever finishes first sets it back to false.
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

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Private Members

        private Dispatcher _dispatcher;
        private bool _disposed;
        private string _selectedJournal;
        private bool _processing;
        private IEnumerable<JournalEntryItem> _journalEntries;

        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="JournalViewModel"/> class.
        /// </summary>
        /// <param name="dispatcher">The dispatcher.</param>
        public JournalViewModel(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            _dispatcher = dispatcher;
            Journals =  new ObservableCollection<string>();
            // The event can arrive on the poll timer's thread-pool thread.
            ApplicationContext.Instance.ServiceStateChanged += OnServiceStateChanged;
        }

        ~JournalViewModel()
        {
            Dispose(false);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// May run off the UI thread when started by OnServiceStateChanged. Collection changes go
        /// through the dispatcher, but Processing changes are raised on the calling thread.
        /// </summary>
        public async Task LoadJournalsAsync()
        {
            var request = new GetJournalsRequest();
            GetJournalsResponse response = null;

            Processing = true;
            try
            {
                // Clear the journal entry list via the dispatcher.
                await _dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Clearing the selection first raises the SelectedJournal change without
                        // loading any entries.
                        SelectedJournal = null;
                        Journals.Clear();
                    }));

                // Start a new task for sending/receiving directconnect data.
                await Task.Run(() =>
                {
                    // The blocking request runs on a pool thread so the dispatcher stays
                    // responsive. It throws if InitializeInterface hasn't run, and the catch below
                    // logs that.
                    response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetJournalsResponse>(request);
                });

                // Use the dispatcher to update the journal entries once the data is loaded.
                await _dispatcher.BeginInvoke(new Action(() =>
                {
                    // A null response, an unsuccessful result and a null list are only logged or
                    // ignored, which leaves Journals empty.
                    if (response != null)
                    {
                        if ((response.Result != null) && (response.Result.Successful == true))
                        {
                            if (response.Journals != null)
                            {
                                // Cleared again here, in the same dispatcher call as the adds, so
                                // overlapping loads don't list every journal twice.
                                Journals.Clear();
                                foreach (var journal in response.Journals)
                                {
                                    Journals.Add(journal);
                                }
                            }
                        }
                        else
                        {
                            ApplicationLogger.LogError("Could not load journals: " + (response.Result != null ? response.Result.ResultText : "Unknown"));
                        }
                    }
                    else
                    {
                        ApplicationLogger.LogError("No response received from the server.");
                    }
                }));
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
            }
            finally
            {
                // Reset even when a step throws.
                Processing = false;
            }
            
        }

        #endregion

        #region IDisposable Methods

        /// <summary>
        /// Releases this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Private Methods
        /// <summary>
        /// Loads the entries of the specified journal.
        /// </summary>
        /// <param name="journalName"></param>
        public async Task LoadJournalEntries(string journalName)
        {
            var request = new GetJournalEntriesRequest() { JournalName = journalName };
            GetJournalEntriesResponse response = null;
            // Entries are collected first and assigned once, so the view gets a single change
            // notification.
            var tempList = new List<JournalEntryItem>();

            Processing = true;

            try
            {
                // Clear the journal entry list via the dispatcher.
                await _dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Stays null if the request fails, so old entries never remain next to a
                        // new selection.
                        JournalEntries = null;
                    }));

                // Start a new task for sending/receiving directconnect data.
                await Task.Run(() =>
                {
                    response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetJournalEntriesResponse>(request);
                });

                // Use the dispatcher to update the journal entries once the data is loaded.
                await _dispatcher.BeginInvoke(new Action(() =>
                {
                    if (response != null)
                    {
                        if ((response.Result != null) && (response.Result.Successful == true))
                        {
                            // An answer for a journal that is no longer selected is dropped, so
                            // it can't show its entries under a later selection.
                            if (response.JournalEntries != null && journalName == _selectedJournal)
                            {
                                foreach (var str in response.JournalEntries)
                                {
                                    tempList.Add(ParseJournalEntry(str));
                                }

                                JournalEntries = tempList;
                            }
                        }
                        else
                        {
                            ApplicationLogger.LogError("Could not load journal entries: " + (response.Result != null ? response.Result.ResultText : "Unknown"));
                        }
                    }
                    else
                    {
                        ApplicationLogger.LogError("No response received from the server.");
                    }
                }));
               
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
        /// Parses the string to separate datetime and content.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private JournalEntryItem ParseJournalEntry(string str)
        {
            // Expects a 24-character timestamp, one separator at index 24, and the text from index
            // 25 on. For example, a 30-character line gives a 5-character JournalEntry.
            // A shorter line is kept whole as the text.
            JournalEntryItem item = new JournalEntryItem() { JournalEntry = str };
            DateTime date = DateTime.MinValue;
            string journalStr;

            if (str.Length >= 25)
            {
                var dateStr = str.Substring(0, 24);
                journalStr = str.Substring(25, str.Length - 25);

                // The "ffff" part needs exactly four fraction digits. If parsing fails, Date and
                // Time stay unset but the text is still kept.
                if (DateTime.TryParseExact(dateStr, "yyyy-MM-dd HH:mm:ss ffff", CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                {
                    item.Date = date.Date.ToShortDateString();
                   // Subtracting the date leaves the time of day, e.g. 14:05:30. Adding that to
                   // MinValue gives a DateTime that can be formatted. Both strings use the current
                   // culture's short formats.
                   item.Time = (DateTime.MinValue + (date - date.Date)).ToShortTimeString();
                }
                item.JournalEntry = journalStr;
            }

            return item;
        }

        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Only a start triggers a reload; a stop leaves the lists as they are. The 5-second sleep
        /// blocks the thread that raised the event: the poll timer's pool thread, or the thread
        /// that called TryStartService. LoadJournalsAsync catches its own errors, so nothing
        /// escapes this async void.
        /// </summary>
        private async void OnServiceStateChanged(object sender, bool e)
        {
            if (e == true)
            {
                // Wait a little bit to let the Service initialize.
                System.Threading.Thread.Sleep(5000);

                // Start loading the journals in a task.
                await LoadJournalsAsync();
            }
        }

        private void Dispose(bool disposing)
        {
            // Repeated calls unsubscribe only once.
            if (_disposed == false)
            {
                ApplicationContext.Instance.ServiceStateChanged -= OnServiceStateChanged;
                _disposed = true;
            }
        }

        #endregion

        #endregion
    }
}
