namespace FenreNia.Connect_Configurator
{
    using GAT.Direct.Connect.Commands;
    using GAT.Framework.UI.ViewModels;
    using GAT.Logging;
    using System;

    /// <summary>
    /// Exposes the server address and port stored in the shared configurator configuration. Setters
    /// write to that configuration immediately; Save persists it.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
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
        /// Reinitialises the shared interface with the current settings and treats any non-null
        /// journal response as success. Exceptions are logged and reported as false.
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
