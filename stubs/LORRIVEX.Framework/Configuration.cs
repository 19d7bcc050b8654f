// Stand-in for the maker's interface configuration types.
using System.Collections.Generic;
using System.Text;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Serializers;

namespace LORRIVEX.Framework.CommunicationInterfaces.Services.Configuration
{
    public interface ICommunicationConfiguration
    {
        string InterfaceName { get; }
        int ParallelProcessGrade { get; }
        Dictionary<string, bool> AvailableCommands { get; }
        IEnumerable<IInterfaceSerializer> AvailableSerializers { get; }
        Encoding Encoding { get; set; }
        string StartOfFrame { get; set; }
        string EndOfFrame { get; set; }
        string RemoteLocation { get; set; }
        int PortNumber { get; set; }
        bool MustLogin { get; set; }
        int ResponseTimeout { get; set; }
        IInterfaceSerializer Serializer { get; set; }

        bool IsCommandSupported(string commandCaption);
    }

    /// <summary>
    /// StartOfFrame and EndOfFrame are hex text of one byte each; ResponseTimeout is in ms.
    /// MustLogin is kept as a setting only: the stand-in service asks for no login.
    /// </summary>
    public abstract class InterfaceConfigurationBase : ICommunicationConfiguration
    {
        protected InterfaceConfigurationBase(string path)
        {
            ConfigurationFile = path;
        }

        /// <summary>
        /// The settings file that the derived configuration takes its values from.
        /// </summary>
        public string ConfigurationFile { get; private set; }

        public abstract string InterfaceName { get; }
        public abstract int ParallelProcessGrade { get; }
        public abstract Dictionary<string, bool> AvailableCommands { get; }
        public abstract IEnumerable<IInterfaceSerializer> AvailableSerializers { get; }
        public Encoding Encoding { get; set; }
        public string StartOfFrame { get; set; }
        public string EndOfFrame { get; set; }
        public string RemoteLocation { get; set; }
        public int PortNumber { get; set; }
        public bool MustLogin { get; set; }
        public int ResponseTimeout { get; set; }
        public IInterfaceSerializer Serializer { get; set; }

        public abstract bool IsCommandSupported(string commandCaption);
    }
}
