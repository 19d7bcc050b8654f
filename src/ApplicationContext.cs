/*
 * Lazily created singleton that supplies fixed identity values to the framework (id, name,
 * business area, milestone, no expiry), a version and release date read from the entry assembly,
 * and a culture kept by the localization helper. It also tracks whether the Windows service named
 * by SERVICENAME is running. Initialize must be called first: it creates the controller and a
 * timer that polls at once and then every 5000 ms. TryStartService and TryStopService change the
 * service while holding _serviceLock, and the poll skips any tick that finds the lock taken. A
 * change made by those calls is therefore reported by the call itself and not again by the poll.
 */
using LORRIVEX.Framework;
using LORRIVEX.Framework.ApplicationContext;
using LORRIVEX.Framework.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.ServiceProcess;
using System.Reflection;
using System.IO;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// The ApplicationContext class defines the information about the assembly.
    /// </summary>
    public class ApplicationContext : IApplicationContext
    {
        #region Public Properties

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ApplicationContext Instance
        {
            get
            {
                // Created on first access; every later access returns the same object.
                if (_instance == null)
                {
                    _instance = new ApplicationContext();
                }

                return _instance;
            }
        }

        public bool ServiceCurrentlyStarted
        {
            get { return _serviceCurrentlyStarted; }
        }

        #endregion Public Properties

        #region IApplicationContext Properties

        /// <summary>
        /// Gets the application id. Is used to differentiate the applications.
        /// </summary>
        /// <value>The application id.</value>
        public int ApplicationId
        {
            get { return 33; }
        }

        /// <summary>
        /// Gets the name of the application.
        /// </summary>
        /// <value>The name of the application.</value>
        public string ApplicationName
        {
            get { return "GAT DIRECT.Connect Configurator"; }
        }

        /// <summary>
        /// Gets the business area that relates to the assembly.
        /// </summary>
        /// <value>The business area.</value>
        public GantnerBusinessAreas BusinessArea
        {
            get { return GantnerBusinessAreas.System; }
        }

        /// <summary>
        /// Gets/Sets the current culture of the application.
        /// </summary>
        /// <value>The current culture.</value>
        public CultureInfo CurrentCulture
        {
            get
            {
                // No culture is stored here; the getter reads the helper's selected language, and
                // the setter wraps the value in a new Language and hands it to the helper.
                return LocalizationHelper.Instance.SelectedLanguage.CultureInfo;
            }
            set
            {
                LocalizationHelper.Instance.SelectedLanguage = new Language(value);
            }
        }

        /// <summary>
        /// Gets the current milestone.
        /// </summary>
        /// <value>The current milestone.</value>
        public Milestones CurrentMilestone
        {
            get { return Milestones.Release; }
        }

        /// <summary>
        /// Gets the current version of the application assembly.
        /// </summary>
        /// <value>The current version.</value>
        public string CurrentVersion
        {
            get
            {
                var version = new Version(1, 0, 0);

                try
                {
                    version = Assembly.GetEntryAssembly().GetName().Version;
                }
                catch { }

                return version.ToString();
            }
        }

        /// <summary>
        /// Gets the release date (= creation date) of the application assembly.
        /// </summary>
        /// <value>The release date.</value>
        public DateTime ReleaseDate
        {
            get
            {
                // Falls back to the current time when the entry assembly file doesn't exist or any
                // step throws.
                var creationTime = DateTime.Now;

                try
                {
                    if (File.Exists(Assembly.GetEntryAssembly().Location))
                    {
                        creationTime = new FileInfo(Assembly.GetEntryAssembly().Location).CreationTime;
                    }
                }
                catch { }

                return creationTime;
            }
        }

        public DateTime VersionExpiration
        {
            // The latest representable date, so any comparison with the current time finds the
            // version not yet expired.
            get { return DateTime.MaxValue; }
        }

        #endregion IApplicationContext Properties

        #region Public Events

        /// <summary>
        /// Argument is true when the service is running and false when it is not; it is raised on a
        /// timer thread by the poll, or on the caller's thread by start and stop, so UI handlers
        /// must marshal to their dispatcher.
        /// </summary>
        public event EventHandler<Boolean> ServiceStateChanged;

        #endregion

        #region Private Members

        private static ApplicationContext _instance;

        private Timer _serviceRefreshTimer;
        private const string SERVICENAME = "FenreNia.Connect";
        private ServiceController _service;
        /// <summary>
        /// Last known running state; written by start, stop and the poll under _serviceLock, but
        /// read by ServiceCurrentlyStarted without it.
        /// </summary>
        private bool _serviceCurrentlyStarted;
        /// <summary>
        /// Guards _service and _serviceCurrentlyStarted so a poll can't refresh the controller
        /// while a start or stop is waiting on it.
        /// </summary>
        private readonly object _serviceLock = new object();

        #endregion Private Members

        #region Constructor & Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationContext"/> class.
        /// </summary>
        private ApplicationContext()
        {
        }
        #endregion Constructor & Destructor

        public void Initialize()
        {
            _service = new ServiceController();
            _service.ServiceName = SERVICENAME;
            // Due time 0 runs the first poll right away, so the state and the first change event
            // arrive shortly after Initialize.
            _serviceRefreshTimer = new Timer(TimerElapsed, null, 0, 5000);
        }

        /// <summary>
        /// Throws if the service isn't installed and blocks for up to 60 seconds while the service
        /// stops.
        /// </summary>
        public bool TryStopService()
        {
            bool result = false;

            if (IsServiceInstalled())
            {
                // The poll skips while this holds the lock.
                lock (_serviceLock)
                {
                    _service.Stop();
                    _service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMilliseconds(60000));
                    // Refresh makes Status re-read the service's state instead of returning a
                    // value cached on the controller.
                    _service.Refresh();
                    // Any status other than Running counts as stopped here.
                    if (_service.Status != ServiceControllerStatus.Running)
                    {
                        result = true;
                        _serviceCurrentlyStarted = false;
                        OnServiceStateChanged(_serviceCurrentlyStarted);
                    }
                }
            }
            else
            {
                throw new Exception("Service is not installed on this Machine.");
            }

            return result;
        }

        /// <summary>
        /// Mirror of TryStopService, but returns true only when the refreshed status is Running.
        /// </summary>
        public bool TryStartService()
        {
            bool result = false;

            if (IsServiceInstalled())
            {
                lock (_serviceLock)
                {
                    _service.Start();
                    _service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromMilliseconds(60000));
                    _service.Refresh();
                    if (_service.Status == ServiceControllerStatus.Running)
                    {
                        result = true;
                        _serviceCurrentlyStarted = true;
                        OnServiceStateChanged(_serviceCurrentlyStarted);
                    }
                }
            }
            else
            {
                throw new Exception("Service is not installed on this Machine.");
            }

            return result;
        }

        public bool IsServiceInstalled()
        {
            // Matches the exact service name against every service on the machine; this runs on
            // each poll and before each start or stop.
            return ServiceController.GetServices().Where(x => x.ServiceName == SERVICENAME).FirstOrDefault() != null;
        }

        private void TimerElapsed(object state)
        {
            // A start or stop in progress owns the controller and raises its own change.
            if (!Monitor.TryEnter(_serviceLock))
            {
                return;
            }

            try
            {
                // Kept so the event is raised only when the polled state differs from the last
                // known one.
                bool oldState = _serviceCurrentlyStarted;

                if (IsServiceInstalled())
                {
                    _service.Refresh();
                    _serviceCurrentlyStarted = _service.Status == ServiceControllerStatus.Running;

                    if (oldState != _serviceCurrentlyStarted)
                    {
                        OnServiceStateChanged(_serviceCurrentlyStarted);
                    }
                }
                else
                {
                    // Marked as not started without raising ServiceStateChanged.
                    _serviceCurrentlyStarted = false;
                }
            }
            finally
            {
                // Released in finally so the lock is freed even when the query or a handler
                // throws.
                Monitor.Exit(_serviceLock);
            }
        }

        private void OnServiceStateChanged(bool started)
        {
            if (ServiceStateChanged != null)
            {
                ServiceStateChanged(this, started);
            }
        }
    }
}
