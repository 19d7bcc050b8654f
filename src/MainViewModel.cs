/*
 * Holds the main window's state and talks to the server for it. TestConnectionAsync sends a
 * server-information request through the DirectConnectInterface singleton on the thread pool,
 * retrying every two seconds, and sets MobileConnectEnabled and ServiceAvailable from the answer.
 * TestMobileConnect first asks the server whether its mobile web service is running. It then posts
 * to that service's status endpoint over HTTP and reads four fields from the JSON reply.
 * ServiceStarted follows ApplicationContext's ServiceStateChanged event, and AdaptersVisible and
 * JournalVisible exclude each other so that only one content panel counts as shown.
 */
namespace FenreNia.Connect_Configurator
{
    using LORRIVEX.Direct.Connect.Commands;
    using LORRIVEX.Framework.CommunicationInterfaces;
    using LORRIVEX.Framework.UI.ViewModels;
    using LORRIVEX.Logging;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;

    public class MainViewModel : ViewModelBase
    {
        private bool _serviceStarted;
        private bool _adaptersVisible;
        private bool _journalVisible;
        private bool _serviceAvailable;
        private bool _mobileConnectEnabled;

        /// <summary>
        /// Posts body as JSON to url and returns the reply text, or an empty string when no
        /// response object comes back. The body is encoded as ISO-8859-1 and the reply is decoded
        /// as UTF-8. Failures such as an HTTP error status are raised as exceptions from
        /// GetResponseAsync and reach the caller unhandled.
        /// </summary>
        private async Task<string> SendRequest(string url, string body)
        {
            string retVal = string.Empty;

            WebRequest request = WebRequest.Create(url);

            if (request.Headers == null)
            {
                request.Headers = new WebHeaderCollection();
            }
            request.Method = "POST";
            request.ContentType = "application/json";

            byte[] byteArray = Encoding.GetEncoding("iso-8859-1").GetBytes(body);

            // The request stream is disposed before the response is requested, which completes the
            // upload of the body.
            using (Stream stream = await request.GetRequestStreamAsync())
            {
                stream.Write(byteArray, 0, byteArray.Length);
            }

            WebResponse response = await request.GetResponseAsync();
            if (response != null)
            {
                using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                {
                    retVal = reader.ReadToEnd();
                }
            }

            return retVal;
        }

        /// <summary>
        /// Returns null when the server gives no answer. It returns a result with IsStarted false
        /// when the mobile web service is not running, and otherwise a result filled from the
        /// status endpoint. Errors from SendRequest or from the JSON parsing propagate to the
        /// caller.
        /// </summary>
        public async Task<MobileConnectResult> TestMobileConnect(string ipAddress)
        {
            MobileConnectResult retVal = null;

            TestMobileConnectRequest request = new TestMobileConnectRequest();
            TestMobileConnectResponse response = null;

            // The blocking request runs on the thread pool, as in TestConnectionAsync, so the UI
            // thread stays responsive.
            response = await Task.Run(() => DirectConnectInterface.Instance.InterfacesManager.SendRequest<TestMobileConnectResponse>(request));
            if (response != null)
            {
                if (response.IsStarted)
                {
                    retVal = new MobileConnectResult { IsStarted = true};
                    var url = response.BaseUrl.Replace("localhost", ipAddress) + "MDGetStatus";
                    retVal.Message = await SendRequest(url, "");
                    if (!string.IsNullOrWhiteSpace(retVal.Message))
                    {
                        // Each of the four keys must be present, because GetValue returns null for
                        // a missing one and the ToString call then throws.
                        JObject data = JsonConvert.DeserializeObject<JObject>(retVal.Message);
                        retVal.Url = url;
                        retVal.IsLicensed = data.GetValue("IsLicensed").ToString();
                        retVal.IsActivated = data.GetValue("IsActivated").ToString();
                        retVal.MaxDeviceAmount = data.GetValue("MaxDeviceAmount").ToString();
                        retVal.CurrentDeviceAmount = data.GetValue("CurrentDeviceAmount").ToString();
                        // The raw reply is replaced with indented JSON so that it reads well when
                        // shown.
                        retVal.Message = JsonConvert.SerializeObject(data, Formatting.Indented);
                    }
                }
                else
                {
                    retVal = new MobileConnectResult { IsStarted = false, Message = "The web service is not stared" };
                }
            }
            return retVal;
        }

        public bool MobileConnectEnabled
        {
            get { return _mobileConnectEnabled; }
            private set
            {
                if (_mobileConnectEnabled != value)
                {
                    _mobileConnectEnabled = value;
                    OnPropertyChanged("MobileConnectEnabled");
                }
            }
        }

        public bool ServiceAvailable
        {
            get { return _serviceAvailable; }
            set
            {
                if (_serviceAvailable != value)
                {
                    _serviceAvailable = value;
                    OnPropertyChanged("ServiceAvailable");
                }
            }
        }

        /// <summary>
        /// Queried on every read and never announced, so bindings see a new value only when they
        /// read it again.
        /// </summary>
        public bool ServiceInstalled
        {
            get { return ApplicationContext.Instance.IsServiceInstalled(); }
        }

        public bool ServiceStarted
        {
            get { return _serviceStarted; }
            private set
            {
                if (_serviceStarted != value)
                {
                    _serviceStarted = value;
                    OnPropertyChanged("ServiceStarted");
                }
            }
        }

        /// <summary>
        /// Setting this true clears JournalVisible, and JournalVisible does the same in return. The
        /// recursion stops after one step: clearing the other panel passes false, which never sets
        /// this one back.
        /// </summary>
        public bool AdaptersVisible
        {
            get { return _adaptersVisible; }
            set
            {
                if (_adaptersVisible != value)
                {
                    _adaptersVisible = value;
                    OnPropertyChanged("AdaptersVisible");
                    if (_adaptersVisible)
                    {
                        JournalVisible = false;
                    }
                }
            }
        }

        public bool JournalVisible
        {
            get { return _journalVisible; }
            set
            {
                if (_journalVisible != value)
                {
                    _journalVisible = value;
                    OnPropertyChanged("JournalVisible");
                    if (_journalVisible)
                    {
                        AdaptersVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// The start state is read once, and the ServiceStateChanged event keeps ServiceStarted
        /// current after that.
        /// </summary>
        public MainViewModel()
        {
            ServiceStarted = ApplicationContext.Instance.ServiceCurrentlyStarted;
            ApplicationContext.Instance.ServiceStateChanged += OnServiceStateChanged;
        }

        private void OnServiceStateChanged(object sender, bool e)
        {
            ServiceStarted = e;
        }

        /// <summary>
        /// The counter is decremented before each attempt and tested after it, so tries is the
        /// maximum number of attempts, and zero or a negative value still gives one. Each failed
        /// attempt, the last one included, is followed by a two-second wait: with tries set to 10
        /// and no answer, that makes ten requests and twenty seconds of waiting.
        /// </summary>
        public async Task<bool> TestConnectionAsync(bool reinitialize, int tries = 1)
        {
            bool retVal = false;

            GetServerInformationRequest serverInfoRequest = new GetServerInformationRequest();
            GetServerInformationResponse response = null;

            int counter = tries;

            try
            {
                // The interface is rebuilt once before the first attempt, not between retries.
                if (reinitialize)
                {
                    DirectConnectInterface.Instance.InitializeInterface();
                }

                do
                {
                    counter--;
                    try
                    {
                        await Task.Run(() =>
                        {
                            response =
                                DirectConnectInterface.Instance.InterfacesManager
                                    .SendRequest<GetServerInformationResponse>(serverInfoRequest);
                        });
                        if (response != null)
                        {
                            MobileConnectEnabled = response.MobileConnectEnabled;
                        }
                    }
                    catch
                    {
                    }

                    // An exception from the request leaves response null, so it counts as a failed
                    // attempt and is retried.
                    retVal = response != null;

                    if (!retVal)
                    {
                        await Task.Delay(2000);
                    }
                }
                while (!retVal && counter > 0);

                // This method never sets ServiceAvailable to false; the window does that when a
                // test fails.
                if (retVal)
                {
                    ServiceAvailable = true;
                }
            }
            catch (Exception)
            {
                retVal = false;
            }

            return retVal;
        }
    }
}
