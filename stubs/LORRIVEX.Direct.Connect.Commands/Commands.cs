// Stand-in for the service's commands assembly: the requests and responses that the
// configurator and the service exchange, with the members their callers use.
using System;
using System.Collections.Generic;
using LORRIVEX.Framework.CommunicationInterfaces;
using LORRIVEX.Framework.Licencing;

namespace LORRIVEX.Direct.Connect.Commands
{
    public class Result
    {
        public bool Successful { get; set; }
        public string ResultText { get; set; }
    }

    public class AdapterInfo
    {
        public string Name { get; set; }
    }

    public class GetServerInformationRequest : IInterfaceCommand { }

    public class GetServerInformationResponse : IInterfaceCommand
    {
        public bool MobileConnectEnabled { get; set; }
    }

    public class TestMobileConnectRequest : IInterfaceCommand { }

    public class TestMobileConnectResponse : IInterfaceCommand
    {
        public bool IsStarted { get; set; }
        public string BaseUrl { get; set; }
    }

    public class GetAdaptersRequest : IInterfaceCommand { }

    public class GetAdaptersResponse : IInterfaceCommand
    {
        public List<AdapterInfo> Adapters { get; set; }
    }

    public abstract class AdapterRequest : IInterfaceCommand
    {
        public string AdapterName { get; set; }
    }

    public abstract class AdapterConfigurationResponse : IInterfaceCommand
    {
        public string ConfigurationText { get; set; }
        public Result Result { get; set; }
    }

    public class GetAdapterGeneralConfigurationRequest : AdapterRequest { }

    public class GetAdapterGeneralConfigurationResponse : AdapterConfigurationResponse { }

    public class GetAdapterTerminalConfigurationRequest : AdapterRequest { }

    public class GetAdapterTerminalConfigurationResponse : AdapterConfigurationResponse { }

    public abstract class SetAdapterConfigurationRequest : AdapterRequest
    {
        public string ConfigurationText { get; set; }
    }

    public class SetAdapterGeneralConfigurationRequest : SetAdapterConfigurationRequest { }

    public class SetAdapterTerminalConfigurationRequest : SetAdapterConfigurationRequest { }

    public abstract class AdapterResultResponse : IInterfaceCommand
    {
        public Result Result { get; set; }
    }

    public class SetAdapterGeneralConfigurationResponse : AdapterResultResponse { }

    public class SetAdapterTerminalConfigurationResponse : AdapterResultResponse { }

    public class GetTerminalConfigurationPrototypesRequest : AdapterRequest { }

    public class GetTerminalConfigurationPrototypesResponse : IInterfaceCommand
    {
        /// <summary>
        /// Group element name to the XML of one new item of that group.
        /// </summary>
        public Dictionary<string, string> TerminalPrototypes { get; set; }
    }

    public class GetJournalsRequest : IInterfaceCommand { }

    public class GetJournalsResponse : IInterfaceCommand
    {
        public Result Result { get; set; }
        public List<string> Journals { get; set; }
    }

    public class GetJournalEntriesRequest : IInterfaceCommand
    {
        public string JournalName { get; set; }
    }

    public class GetJournalEntriesResponse : IInterfaceCommand
    {
        public Result Result { get; set; }
        public List<string> JournalEntries { get; set; }
    }

    public class GetHardwareIdRequest : IInterfaceCommand { }

    public class GetHardwareIdResponse : IInterfaceCommand
    {
        public string HardwareId { get; set; }
    }

    public class GetHardwareIDsOfAllDrivesRequest : IInterfaceCommand { }

    public class GetHardwareIDsOfAllDrivesResponse : IInterfaceCommand
    {
        public string[] HardwareIDs { get; set; }
    }

    public class AddLicenceRequest : IInterfaceCommand
    {
        public string LicenceCode { get; set; }
    }

    public abstract class ResultResponse : IInterfaceCommand
    {
        public bool Result { get; set; }
    }

    public class AddLicenceResponse : ResultResponse { }

    public class AddActivationRequest : IInterfaceCommand
    {
        public string LicenceCode { get; set; }
        public string HardwareId { get; set; }
        public string ActivationCode { get; set; }
    }

    public class AddActivationResponse : ResultResponse { }

    public class GetLicencesRequest : IInterfaceCommand { }

    public class GetLicencesResponse : IInterfaceCommand
    {
        public string[] Licenses { get; set; }
    }

    public class GetActivationsRequest : IInterfaceCommand { }

    public class GetActivationsResponse : IInterfaceCommand
    {
        public string[] Activations { get; set; }
    }
}

namespace LORRIVEX.Direct.Connect.Commands.Licensing
{
    public abstract class RuntimeDateRequest : IInterfaceCommand
    {
        public RuntimeDate DateType { get; set; }
    }

    public class GetRuntimeDateRequest : RuntimeDateRequest { }

    public class SetRuntimeDateRequest : RuntimeDateRequest
    {
        public DateTime Date { get; set; }
    }

    public class SetRuntimeDateResponse : ResultResponse { }

    public class GetRuntimeDateResponse : ResultResponse
    {
        public DateTime Date { get; set; }
    }
}
