/*
 * Sets up a framed client connection: UTF-8 text between start "02" and end "03", a 3000 ms
 * response timeout and a required login. Host and port come from
 * DirectConnectConfiguratorConfiguration.Instance, so that instance must be initialized before
 * this constructor runs. The constructor also loads the commands assembly next to the executing
 * assembly and gathers every type assignable to IInterfaceCommand. It then passes those types to a
 * single compressing JSON serializer, which is the only entry in AvailableSerializers.
 * IsCommandSupported accepts every caption, while AvailableCommands stays empty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Linq;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Serializers;
using LORRIVEX.Framework.CommunicationInterfaces.Services.Configuration;
using LORRIVEX.Framework.CommunicationInterfaces;

namespace FenreNia.Connect_Configurator
{
    public class DirectConnectInterfaceConfiguration : InterfaceConfigurationBase, ICommunicationConfiguration
    {
        private Dictionary<string, bool> _availableCommands;
        private List<IInterfaceSerializer> _availableSerializers;

        public override string InterfaceName
        {
            get { return "DirectConnectClientInterface"; }
        }

        public override int ParallelProcessGrade
        {
            get { return 1; }
        }

        public override Dictionary<string, bool> AvailableCommands
        {
            get
            {
                return _availableCommands;
            }
        }

        public override IEnumerable<IInterfaceSerializer> AvailableSerializers
        {
            get { return _availableSerializers; }
        }

        public DirectConnectInterfaceConfiguration(string path) : base(path)
        {
            List<Type> serializableCommands = new List<Type>();
            string[] assemblyLocations = { Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "LORRIVEX.Direct.Connect.Commands.dll") };
            Encoding = Encoding.UTF8;
            EndOfFrame = "03";
            // Reading Instance throws SystemException if
            // DirectConnectConfiguratorConfiguration.Initialize has not yet been called.
            RemoteLocation = DirectConnectConfiguratorConfiguration.Instance.ServiceSlotRemoteLocation;
            MustLogin = true;
            PortNumber = DirectConnectConfiguratorConfiguration.Instance.ServiceSlotPort;
            StartOfFrame = "02";
            ResponseTimeout = 3000;

            foreach (string assemblyLocation in assemblyLocations)
            {
                // LoadFrom throws if the DLL is not beside the executing assembly. The filter
                // keeps interfaces and abstract types that are assignable as well as concrete
                // classes.
                IEnumerable<Type> commandTypes = Assembly.LoadFrom(assemblyLocation)
                    .GetTypes().Where(p => typeof(IInterfaceCommand)
                    .IsAssignableFrom(p));
                if (commandTypes != null && commandTypes.Count() > 0)
                {
                    serializableCommands.AddRange(commandTypes.ToList());
                }
            }

            _availableSerializers = new List<IInterfaceSerializer>();
            // If no command types were found, the serializer receives an empty list.
            Serializer = new JSONSerializer(serializableCommands);
            Serializer.Encoding = Encoding.UTF8;
            Serializer.CompressDuringSerialize = true;
            _availableSerializers.Add(Serializer);

            _availableCommands = new Dictionary<string, bool>();
        }

        public override bool IsCommandSupported(string commandCaption)
        {
            return true;
        }
    }
}
