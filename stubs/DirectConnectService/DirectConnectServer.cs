// Stand-in for the Windows service: answers the configurator's commands over the framework's
// framing and JSON serializer, serves the Mobile.Connect status page, and keeps adapters and
// journals as files in its data folder. Its licence side stands in for a licence server and
// always refuses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using LORRIVEX.Direct.Connect.Commands;
using LORRIVEX.Direct.Connect.Commands.Licensing;
using LORRIVEX.Framework.CommunicationInterfaces;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Serializers;
using LORRIVEX.Framework.Licencing;
using Newtonsoft.Json.Linq;

namespace DirectConnectService
{
    public class DirectConnectServer
    {
        private const byte StartOfFrame = 0x02;
        private const byte EndOfFrame = 0x03;
        private const string GeneralFile = "general.xml";
        private const string TerminalFile = "terminals.xml";

        private readonly int _port;
        private readonly int _mobilePort;
        private readonly string _dataFolder;
        private readonly JSONSerializer _serializer;
        private readonly Dictionary<RuntimeDate, DateTime> _runtimeDates = new Dictionary<RuntimeDate, DateTime>();
        private readonly object _sync = new object();
        private TcpListener _listener;
        private HttpListener _statusPage;

        public DirectConnectServer(int port, int mobilePort, string dataFolder)
        {
            _port = port;
            _mobilePort = mobilePort;
            _dataFolder = dataFolder;
            var commandTypes = typeof(GetAdaptersRequest).Assembly.GetTypes().Where(x => typeof(IInterfaceCommand).IsAssignableFrom(x)).ToList();
            _serializer = new JSONSerializer(commandTypes) { CompressDuringSerialize = true };
        }

        public string BaseUrl
        {
            get { return "http://localhost:" + _mobilePort + "/MobileConnect/"; }
        }

        private string AdaptersFolder
        {
            get { return Path.Combine(_dataFolder, "Adapters"); }
        }

        private string JournalsFolder
        {
            get { return Path.Combine(_dataFolder, "Journals"); }
        }

        public void Start()
        {
            if (_mobilePort != 0)
            {
                _statusPage = new HttpListener();
                _statusPage.Prefixes.Add(BaseUrl);
                _statusPage.Prefixes.Add(BaseUrl.Replace("localhost", IPAddress.Loopback.ToString()));
                _statusPage.Start();
                new Thread(ServeStatusPage) { IsBackground = true }.Start();
            }

            _listener = new TcpListener(IPAddress.Loopback, _port);
            _listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
            WriteJournal("Service", "Service started on port " + _port);
        }

        public void Stop()
        {
            _listener.Stop();
            if (_statusPage != null)
            {
                _statusPage.Close();
            }
        }

        private void AcceptClients()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = _listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers each request frame of one client with one frame, in order.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new BufferedStream(stream);
                    byte[] payload;
                    while ((payload = Framing.ReadFrame(reader, StartOfFrame, EndOfFrame)) != null)
                    {
                        var answer = Answer(_serializer.Deserialize(payload));
                        Framing.WriteFrame(stream, StartOfFrame, EndOfFrame, _serializer.Serialize(answer));
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine("Client dropped: " + ex.Message);
                }
            }
        }

        private IInterfaceCommand Answer(IInterfaceCommand request)
        {
            switch (request)
            {
                case GetServerInformationRequest _:
                    return new GetServerInformationResponse { MobileConnectEnabled = _statusPage != null };
                case TestMobileConnectRequest _:
                    return new TestMobileConnectResponse { IsStarted = _statusPage != null, BaseUrl = _statusPage != null ? BaseUrl : null };
                case GetAdaptersRequest _:
                    return new GetAdaptersResponse { Adapters = Directory.GetDirectories(AdaptersFolder).Select(x => new AdapterInfo { Name = Path.GetFileName(x) }).ToList() };
                case GetAdapterGeneralConfigurationRequest r:
                    return ReadConfiguration(new GetAdapterGeneralConfigurationResponse(), r.AdapterName, GeneralFile);
                case GetAdapterTerminalConfigurationRequest r:
                    return ReadConfiguration(new GetAdapterTerminalConfigurationResponse(), r.AdapterName, TerminalFile);
                case SetAdapterGeneralConfigurationRequest r:
                    return new SetAdapterGeneralConfigurationResponse { Result = WriteConfiguration(r, GeneralFile) };
                case SetAdapterTerminalConfigurationRequest r:
                    return new SetAdapterTerminalConfigurationResponse { Result = WriteConfiguration(r, TerminalFile) };
                case GetTerminalConfigurationPrototypesRequest r:
                    return new GetTerminalConfigurationPrototypesResponse { TerminalPrototypes = ReadPrototypes(r.AdapterName) };
                case GetJournalsRequest _:
                    return new GetJournalsResponse { Result = Success(), Journals = Directory.GetFiles(JournalsFolder, "*.txt").Select(Path.GetFileNameWithoutExtension).ToList() };
                case GetJournalEntriesRequest r:
                    return ReadJournal(r.JournalName);
                case GetHardwareIdRequest _:
                    return new GetHardwareIdResponse { HardwareId = HardwareId(Environment.MachineName) };
                case GetHardwareIDsOfAllDrivesRequest _:
                    return new GetHardwareIDsOfAllDrivesResponse { HardwareIDs = DriveInfo.GetDrives().Select(x => HardwareId(Environment.MachineName + x.Name)).ToArray() };
                case AddLicenceRequest _:
                    return new AddLicenceResponse { Result = false };
                case AddActivationRequest _:
                    return new AddActivationResponse { Result = false };
                case GetLicencesRequest _:
                    return new GetLicencesResponse { Licenses = new string[0] };
                case GetActivationsRequest _:
                    return new GetActivationsResponse { Activations = new string[0] };
                case SetRuntimeDateRequest r:
                    lock (_sync)
                    {
                        _runtimeDates[r.DateType] = r.Date;
                    }
                    return new SetRuntimeDateResponse { Result = true };
                case GetRuntimeDateRequest r:
                    lock (_sync)
                    {
                        DateTime date;
                        var known = _runtimeDates.TryGetValue(r.DateType, out date);
                        return new GetRuntimeDateResponse { Result = known, Date = date };
                    }
                default:
                    throw new InvalidDataException("Unknown command " + (request == null ? "" : request.GetType().Name));
            }
        }

        private static Result Success()
        {
            return new Result { Successful = true, ResultText = "" };
        }

        private static Result Failure(string text)
        {
            return new Result { Successful = false, ResultText = text };
        }

        /// <summary>
        /// The adapter's folder, looked up among the adapters that exist; null for another name.
        /// </summary>
        private string AdapterFolder(string adapterName)
        {
            return Directory.GetDirectories(AdaptersFolder).FirstOrDefault(x => Path.GetFileName(x) == adapterName);
        }

        private AdapterConfigurationResponse ReadConfiguration(AdapterConfigurationResponse response, string adapterName, string file)
        {
            var folder = AdapterFolder(adapterName);
            if (folder == null)
            {
                response.Result = Failure("Unknown adapter '" + adapterName + "'.");
                return response;
            }

            lock (_sync)
            {
                response.ConfigurationText = File.ReadAllText(Path.Combine(folder, file));
            }
            response.Result = Success();
            return response;
        }

        private Result WriteConfiguration(SetAdapterConfigurationRequest request, string file)
        {
            var folder = AdapterFolder(request.AdapterName);
            if (folder == null)
            {
                return Failure("Unknown adapter '" + request.AdapterName + "'.");
            }

            lock (_sync)
            {
                File.WriteAllText(Path.Combine(folder, file), request.ConfigurationText);
            }
            WriteJournal(request.AdapterName, "Configuration " + file + " saved");
            return Success();
        }

        /// <summary>
        /// One file a group: its name is the group's element name, its content one new item.
        /// </summary>
        private Dictionary<string, string> ReadPrototypes(string adapterName)
        {
            var folder = AdapterFolder(adapterName);
            var prototypes = folder == null ? new string[0] : Directory.GetFiles(Path.Combine(folder, "prototypes"), "*.xml");
            return prototypes.ToDictionary(Path.GetFileNameWithoutExtension, File.ReadAllText);
        }

        private GetJournalEntriesResponse ReadJournal(string journalName)
        {
            var file = Directory.GetFiles(JournalsFolder, "*.txt").FirstOrDefault(x => Path.GetFileNameWithoutExtension(x) == journalName);
            if (file == null)
            {
                return new GetJournalEntriesResponse { Result = Failure("Unknown journal '" + journalName + "'.") };
            }

            lock (_sync)
            {
                return new GetJournalEntriesResponse { Result = Success(), JournalEntries = File.ReadAllLines(file).ToList() };
            }
        }

        /// <summary>
        /// A line is the time as "yyyy-MM-dd HH:mm:ss ffff", one space and the text.
        /// </summary>
        private void WriteJournal(string journalName, string text)
        {
            lock (_sync)
            {
                Directory.CreateDirectory(JournalsFolder);
                File.AppendAllText(Path.Combine(JournalsFolder, journalName + ".txt"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ffff", CultureInfo.InvariantCulture) + " " + text + Environment.NewLine);
            }
        }

        private static string HardwareId(string source)
        {
            using (var sha = SHA256.Create())
            {
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(source)), 0, 8).Replace("-", "");
            }
        }

        /// <summary>
        /// Answers a POST to BaseUrl + MDGetStatus: Mobile.Connect is neither licensed nor
        /// activated, and counts the mobile terminals of all adapters.
        /// </summary>
        private void ServeStatusPage()
        {
            while (_statusPage.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = _statusPage.GetContext();
                }
                catch (Exception)
                {
                    return;
                }

                using (var response = context.Response)
                {
                    if (context.Request.HttpMethod != "POST" || !context.Request.Url.AbsolutePath.EndsWith("/MDGetStatus"))
                    {
                        response.StatusCode = 404;
                        continue;
                    }

                    var status = new JObject(
                        new JProperty("IsLicensed", false),
                        new JProperty("IsActivated", false),
                        new JProperty("MaxDeviceAmount", 0),
                        new JProperty("CurrentDeviceAmount", CountMobileTerminals()));
                    var body = Encoding.UTF8.GetBytes(status.ToString());
                    response.ContentType = "application/json";
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        private int CountMobileTerminals()
        {
            lock (_sync)
            {
                return Directory.GetDirectories(AdaptersFolder)
                    .Sum(x => XDocument.Load(Path.Combine(x, TerminalFile)).Descendants("mobileTerminal").Count());
            }
        }
    }
}
