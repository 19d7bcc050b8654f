/*
 * Implements licence data access by sending each call as a request through
 * DirectConnectInterface.Instance.InterfacesManager and returning one field of the typed response.
 * All licence storage and hardware identification therefore happen on the remote side. Each method
 * builds a fresh request, sends it with SendRequest and reads back HardwareId, HardwareIDs,
 * Result, Licenses or Activations. Any exception from SendRequest reaches the caller unchanged,
 * with no retry or fallback.
 */
using LORRIVEX.Direct.Connect.Commands;
using LORRIVEX.Framework.Licencing.Service.DataAccess;

namespace FenreNia.Connect_Configurator
{
    public class DirectConnectLicenseDataAccess : LicenceDataAccessBase
    {
        public override string GetHardwareId()
        {
            GetHardwareIdRequest request = new GetHardwareIdRequest();
            // The response is used directly, so this method returns whatever hardware ID the
            // remote side reports.
            GetHardwareIdResponse response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetHardwareIdResponse>(request);
            return response.HardwareId;
        }

        public override string[] GetHardwareIDsOfAllDrives()
        {
            GetHardwareIDsOfAllDrivesRequest request = new GetHardwareIDsOfAllDrivesRequest();
            GetHardwareIDsOfAllDrivesResponse response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetHardwareIDsOfAllDrivesResponse>(request);
            return response.HardwareIDs;
        }

        public override bool AddLicence(string licenceCode)
        {
            AddLicenceRequest request = new AddLicenceRequest();
            request.LicenceCode = licenceCode;
            AddLicenceResponse response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<AddLicenceResponse>(request);
            // Result is the remote side's verdict: false means it did not accept the licence code.
            return response.Result;
        }

        public override bool AddActivation(string licenceCode, string hardwareId, string activationCode)
        {
            AddActivationRequest request = new AddActivationRequest();
            request.LicenceCode = licenceCode;
            request.HardwareId = hardwareId;
            // All three values travel in one request, so the remote side checks the activation
            // against the given licence and hardware ID together.
            request.ActivationCode = activationCode;
            AddActivationResponse response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<AddActivationResponse>(request);
            return response.Result;
        }

        public override string[] GetLicences()
        {
            GetLicencesRequest request = new GetLicencesRequest();
            GetLicencesResponse response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetLicencesResponse>(request);
            return response.Licenses;
        }

        public override string[] GetActivations()
        {
            GetActivationsRequest request = new GetActivationsRequest();
            GetActivationsResponse response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetActivationsResponse>(request);
            return response.Activations;
        }

        /// <summary>
        /// returns a system chracteristic based ID for each machine
        /// </summary>
        public override string GetSID()
        {
            // Sends the same request as GetHardwareId, so both return the same value and each
            // costs one round trip.
            return GetHardwareId();
        }

    }
}
