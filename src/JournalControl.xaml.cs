/*
 * WPF user control that shows journals through a JournalViewModel, which it creates with the
 * control's Dispatcher and sets as DataContext. The constructor starts a first load without
 * awaiting it, and ReloadJournals, a routed event handler, runs the same load again. Both catch
 * any exception, log it and show an error box. Unloading the control disposes the model.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// Interaction logic for JournalControl.xaml
    /// </summary>
    public partial class JournalControl : UserControl
    {
        private JournalViewModel _model;

        public JournalControl()
        {
            InitializeComponent();
            _model = new JournalViewModel(this.Dispatcher);
            this.DataContext = _model;
            // The model stays subscribed to the application context until it is disposed.
            this.Unloaded += (sender, e) => _model.Dispose();

            // load initial journals
            LoadJournals();
        }

        /// <summary>
        /// This method is async void so the constructor can start it. Its exceptions must be caught
        /// here because no caller can observe them.
        /// </summary>
        private async void LoadJournals()
        {
            try
            {
                await _model.LoadJournalsAsync();
            }
            catch (Exception exception)
            {
                LORRIVEX.Logging.ApplicationLogger.LogError("", exception);
                MessageBox.Show("The journals could not be loaded.\n" + exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private async void ReloadJournals(object sender, RoutedEventArgs e)
        {
            try
            {
                await _model.LoadJournalsAsync();
            }
            catch (Exception exception)
            {
                LORRIVEX.Logging.ApplicationLogger.LogError("", exception);
                MessageBox.Show("The journals could not be loaded.\n" + exception.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
