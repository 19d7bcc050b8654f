/*
 * Dialog for the server address and port. Its view model reads and writes straight through to the
 * DirectConnectConfiguratorConfiguration singleton, so each edit changes the in-memory
 * configuration at once, before OK or Cancel. Test runs a synchronous journals request with those
 * values; OK persists the configuration and closes the dialog, and Cancel closes it without
 * saving.
 */
namespace FenreNia.Connect_Configurator
{
    using LORRIVEX.Direct.Connect.Commands;
    using LORRIVEX.Framework.UI.ViewModels;
    using LORRIVEX.Logging;
    using System;
    using System.Windows;

    /// <summary>
    /// The server address and port; OK saves them, Test tries them.
    /// </summary>
    public partial class OptionsView : Window
    {
        private readonly OptionsViewModel _model = new OptionsViewModel();

        public OptionsView()
        {
            InitializeComponent();
            DataContext = _model;
        }

        /// <summary>
        /// The request runs synchronously on the UI thread, so the dialog does not respond until
        /// the request answers or fails.
        /// </summary>
        private void OnTest(object sender, RoutedEventArgs e)
        {
            if (_model.TestConnection())
            {
                MessageBox.Show("The connection to the server works.", "Test", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            else
            {
                MessageBox.Show("The connection to the server could not be established.", "Test", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// The dialog closes with true even when saving fails, so OpenOptions in the main window
        /// still retests the connection with the edited values.
        /// </summary>
        private void OnOk(object sender, RoutedEventArgs e)
        {
            if (!_model.Save())
            {
                MessageBox.Show("The options could not be saved.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }

    public class OptionsViewModel : ViewModelBase
    {
        /// <summary>
        /// There is no backing field: the value lives in the configuration singleton, and the
        /// setter writes there only when the value differs.
        /// </summary>
        public string RemoteLocation
        {
            get 
            { 
                return DirectConnectConfiguratorConfiguration.Instance.ServiceSlotRemoteLocation; 
            }
            set
            {
                if (DirectConnectConfiguratorConfiguration.Instance.ServiceSlotRemoteLocation != value)
                {
                    DirectConnectConfiguratorConfiguration.Instance.ServiceSlotRemoteLocation = value;
                    OnPropertyChanged("RemoteLocation");
                }
            }
        }

        /// <summary>
        /// Like RemoteLocation, this writes through to the configuration singleton and notifies
        /// only on a change.
        /// </summary>
        public int RemotePort
        {
            get 
            { 
                return DirectConnectConfiguratorConfiguration.Instance.ServiceSlotPort; 
            }
            set
            {
                if (DirectConnectConfiguratorConfiguration.Instance.ServiceSlotPort != value)
                {
                    DirectConnectConfiguratorConfiguration.Instance.ServiceSlotPort = value;
                    OnPropertyChanged("RemotePort");
                }
            }
        }

        public bool Save()
        {
            return DirectConnectConfiguratorConfiguration.Instance.Save();
        }

        /// <summary>
        /// The interface is reinitialised before the request. A null response gives false, and so
        /// does any exception, which is logged first.
        /// </summary>
        public bool TestConnection()
        {
            bool retVal = false;
            GetJournalsRequest request = new GetJournalsRequest();

            try
            {
                DirectConnectInterface.Instance.InitializeInterface();
                retVal =
                    DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetJournalsResponse>(request) != null;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                retVal = false;
            }

            return retVal;
        }
    }
}
