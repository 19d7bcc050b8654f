// Stand-in for the maker's communication layer: commands sent as frames over TCP, through the
// first interface whose configuration supports them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Configuration;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Interfaces;
using LORRIVEX.Logging;

namespace LORRIVEX.Framework.CommunicationInterfaces
{
    /// <summary>
    /// Marker of every command that crosses an interface.
    /// </summary>
    public interface IInterfaceCommand
    {
    }

    /// <summary>
    /// A frame is the start byte, the payload and the end byte; the payload never holds either.
    /// </summary>
    public static class Framing
    {
        public static void WriteFrame(Stream stream, byte startOfFrame, byte endOfFrame, byte[] payload)
        {
            var frame = new byte[payload.Length + 2];
            frame[0] = startOfFrame;
            payload.CopyTo(frame, 1);
            frame[frame.Length - 1] = endOfFrame;
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Skips bytes before the start byte; returns null when the stream ends first.
        /// </summary>
        public static byte[] ReadFrame(Stream stream, byte startOfFrame, byte endOfFrame)
        {
            int value;
            while ((value = stream.ReadByte()) != startOfFrame)
            {
                if (value < 0)
                {
                    return null;
                }
            }

            var payload = new MemoryStream();
            while ((value = stream.ReadByte()) != endOfFrame)
            {
                if (value < 0)
                {
                    return null;
                }
                payload.WriteByte((byte)value);
            }

            return payload.ToArray();
        }
    }

    public class CommunicationInterfaceManager : ICommunicationInterfacesManager
    {
        private readonly List<ICommunicationInterface> _givenInterfaces;
        private List<ICommunicationInterface> _interfaces = new List<ICommunicationInterface>();

        public CommunicationInterfaceManager(List<ICommunicationInterface> interfaces)
        {
            _givenInterfaces = interfaces;
        }

        /// <summary>
        /// Takes the given interfaces into use; requests go through none before this.
        /// </summary>
        public void LoadInterfaces()
        {
            _interfaces = new List<ICommunicationInterface>(_givenInterfaces);
        }

        public void Start()
        {
            foreach (var communicationInterface in _interfaces)
            {
                communicationInterface.Start();
            }
        }

        public T SendRequest<T>(IInterfaceCommand request) where T : class
        {
            var commandName = request.GetType().Name;
            var target = _interfaces.FirstOrDefault(x => x.Configuration.IsCommandSupported(commandName));
            if (target == null)
            {
                throw new InvalidOperationException("No interface supports the command " + commandName + ".");
            }

            return target.SendRequest<T>(request);
        }
    }

    /// <summary>
    /// A TCP client to RemoteLocation:PortNumber. Answers come back in the order of the requests;
    /// a frame that arrives while no request waits is a notification.
    /// </summary>
    public class CommunicationInterfaceClientSide : ICommunicationInterface
    {
        private readonly object _sync = new object();
        private readonly Queue<TaskCompletionSource<IInterfaceCommand>> _waiting = new Queue<TaskCompletionSource<IInterfaceCommand>>();
        private readonly SemaphoreSlim _inFlight;
        private TcpClient _client;
        private Guid _clientId;

        public event Action<ICommunicationInterface, Guid, IInterfaceCommand> NotificationReceived;
        public event Action<ICommunicationInterface, Guid> ClientConnected;
        public event Action<ICommunicationInterface, Guid> ClientDisconnected;

        public CommunicationInterfaceClientSide(ICommunicationConfiguration configuration)
        {
            Configuration = configuration;
            _inFlight = new SemaphoreSlim(Math.Max(1, configuration.ParallelProcessGrade));
        }

        public ICommunicationConfiguration Configuration { get; private set; }

        private byte StartOfFrame
        {
            get { return Convert.ToByte(Configuration.StartOfFrame, 16); }
        }

        private byte EndOfFrame
        {
            get { return Convert.ToByte(Configuration.EndOfFrame, 16); }
        }

        /// <summary>
        /// A server that is not there yet is logged; SendRequest tries again.
        /// </summary>
        public void Start()
        {
            try
            {
                Connect();
            }
            catch (SocketException ex)
            {
                ApplicationLogger.LogError("Could not connect to " + Configuration.RemoteLocation + ":" + Configuration.PortNumber, ex);
            }
        }

        /// <summary>
        /// Throws when the server can't be reached or answers later than ResponseTimeout ms;
        /// gives null when the answer is not a T.
        /// </summary>
        public T SendRequest<T>(IInterfaceCommand request) where T : class
        {
            _inFlight.Wait();
            try
            {
                var answer = new TaskCompletionSource<IInterfaceCommand>();
                TcpClient client;
                lock (_sync)
                {
                    client = Connect();
                    _waiting.Enqueue(answer);
                    try
                    {
                        Framing.WriteFrame(client.GetStream(), StartOfFrame, EndOfFrame, Configuration.Serializer.Serialize(request));
                    }
                    catch (IOException)
                    {
                        Disconnect(client);
                        throw;
                    }
                }

                if (Task.WaitAny(new Task[] { answer.Task }, Configuration.ResponseTimeout) < 0)
                {
                    // A late answer must not be taken for the next request's.
                    Disconnect(client);
                    throw new TimeoutException("No answer to " + request.GetType().Name + " within " + Configuration.ResponseTimeout + " ms.");
                }

                return answer.Task.GetAwaiter().GetResult() as T;
            }
            finally
            {
                _inFlight.Release();
            }
        }

        private TcpClient Connect()
        {
            Guid clientId;
            TcpClient client;
            lock (_sync)
            {
                if (_client != null)
                {
                    return _client;
                }

                client = new TcpClient();
                client.Connect(Configuration.RemoteLocation, Configuration.PortNumber);
                _client = client;
                _clientId = clientId = Guid.NewGuid();
                new Thread(() => ReadFrames(client, clientId)) { IsBackground = true }.Start();
            }

            ClientConnected?.Invoke(this, clientId);
            return client;
        }

        private void ReadFrames(TcpClient client, Guid clientId)
        {
            try
            {
                var stream = new BufferedStream(client.GetStream());
                byte[] payload;
                while ((payload = Framing.ReadFrame(stream, StartOfFrame, EndOfFrame)) != null)
                {
                    var command = Configuration.Serializer.Deserialize(payload);
                    TaskCompletionSource<IInterfaceCommand> answer = null;
                    lock (_sync)
                    {
                        if (_waiting.Count > 0)
                        {
                            answer = _waiting.Dequeue();
                        }
                    }

                    if (answer != null)
                    {
                        answer.TrySetResult(command);
                    }
                    else
                    {
                        NotificationReceived?.Invoke(this, clientId, command);
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogDebug("Reading from the server stopped: " + ex.Message);
            }

            Disconnect(client);
        }

        private void Disconnect(TcpClient client)
        {
            Guid clientId;
            lock (_sync)
            {
                if (_client != client)
                {
                    return;
                }

                _client = null;
                clientId = _clientId;
                client.Close();
                while (_waiting.Count > 0)
                {
                    _waiting.Dequeue().TrySetException(new IOException("The connection to the server was closed."));
                }
            }

            ClientDisconnected?.Invoke(this, clientId);
        }
    }
}

namespace LORRIVEX.Framework.CommunicationInterfaces.Services.Interfaces
{
    public interface ICommunicationInterface
    {
        event Action<ICommunicationInterface, Guid, IInterfaceCommand> NotificationReceived;
        event Action<ICommunicationInterface, Guid> ClientConnected;
        event Action<ICommunicationInterface, Guid> ClientDisconnected;

        ICommunicationConfiguration Configuration { get; }

        void Start();

        T SendRequest<T>(IInterfaceCommand request) where T : class;
    }

    public interface ICommunicationInterfacesManager
    {
        void LoadInterfaces();

        void Start();

        T SendRequest<T>(IInterfaceCommand request) where T : class;
    }
}
