/*
 * Singleton holding the communication interfaces manager that JournalViewModel uses to send
 * requests to the server. InitializeInterface must run before InterfacesManager is used, since the
 * property returns null until then. It builds one client-side interface from the configuration
 * file at DirectConnectConfiguratorConfiguration.ConfigFileLocation, hooks its connect, disconnect
 * and notification events to handlers that only log, and wraps it in a manager that is loaded and
 * then started.
 */
using LORRIVEX.Direct.Connect.Commands;
using LORRIVEX.Framework.CommunicationInterfaces;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Interfaces;
using LORRIVEX.Logging;
using System;
using System.Collections.Generic;

namespace FenreNia.Connect_Configurator
{
    public class DirectConnectInterface
    {
        #region Public Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static DirectConnectInterface Instance
        {
            get
            {
                // Created on first access; later accesses return the same object.
                if (_instance == null)
                {
                    _instance = new DirectConnectInterface();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Gets the interfaces manager.
        /// </summary>
        /// <value>The interfaces manager.</value>
        public ICommunicationInterfacesManager InterfacesManager
        {
            get { return _interfacesManager; }
        }

        #endregion

        #region Private Members

        private static DirectConnectInterface _instance;
        private ICommunicationInterfacesManager _interfacesManager;
        #endregion

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectConnectInterface"/> class.
        /// </summary>
        private DirectConnectInterface()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Initializes the interface.
        /// </summary>
        public void InitializeInterface()
        {
            var interfaces = new List<ICommunicationInterface>();

            ICommunicationInterface directConnectIfSetup = new CommunicationInterfaceClientSide(new DirectConnectInterfaceConfiguration(DirectConnectConfiguratorConfiguration.ConfigFileLocation));

            // Handlers are attached before the manager starts, so the first connect event is
            // already logged.
            directConnectIfSetup.NotificationReceived += OnNotificationReceived;
            directConnectIfSetup.ClientConnected += OnClientConnected;
            directConnectIfSetup.ClientDisconnected += OnClientDisconnected;

            interfaces.Add(directConnectIfSetup);

            _interfacesManager = new CommunicationInterfaceManager(interfaces);
            // The manager is loaded before it is started, and only after the field is assigned, so
            // InterfacesManager is set even if either call throws.
            _interfacesManager.LoadInterfaces();
            _interfacesManager.Start();
        }

        /// <summary>
        /// A closed connection is logged as an error; nothing here tries to reconnect.
        /// </summary>
        void OnClientDisconnected(ICommunicationInterface communicationInterface, Guid clientId)
        {
            ApplicationLogger.LogError("The connection to the DC interface has been closed!");
        }

        void OnClientConnected(ICommunicationInterface communicationInterface, Guid clientId)
        {
            ApplicationLogger.LogDebug("The connection to the DC interface has been (re)opened");
        }

        /// <summary>
        /// Notifications from the server are received but ignored.
        /// </summary>
        void OnNotificationReceived(ICommunicationInterface communicationInterface, Guid clientId, IInterfaceCommand command)
        {

        }

        #endregion
    }
}
