using LORRIVEX.Direct.Connect.Commands.Licensing;
using LORRIVEX.Framework.Licencing;
using LORRIVEX.Framework.Licencing.Service.DataAccess;
using System;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// Runtime dates live in the service, so every call is a round trip and nothing is kept
    /// locally.
    /// </summary>
    public class DirectConnectLicencingRuntimeAccess : RuntimeDataAccessBase
    {
        /// <summary>
        /// Tries to set a certain runtimeDate.
        /// </summary>
        /// <param name="dateType">Specifies which date should be set</param>
        /// <param name="time">The time to be set</param>
        /// <returns>Returns true if the time of the specified DateType can be set to the given time.</returns>
        public override bool SetRuntimeDate(RuntimeDate dateType, DateTime time)
        {
            SetRuntimeDateRequest request = new SetRuntimeDateRequest();
            request.DateType = dateType; 
            request.Date = time;

            // Failures in sending or a timeout surface as exceptions from SendRequest, not as a
            // false result.
            var response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<SetRuntimeDateResponse>(request);
            return response.Result;
        }


        /// <summary>
        /// Tries to get a certain runtimeDate.
        /// </summary>
        /// <param name="dateType">Specifies which date should be retrieved</param>
        /// <param name="date">This parameter is set with the required runtimeDate.</param>
        /// <returns>Returns true if the time of the specified DateType could be retrieved</returns>
        public override bool GetRuntimeDate(RuntimeDate dateType, out DateTime date)
        {
            GetRuntimeDateRequest request = new GetRuntimeDateRequest();
            request.DateType = dateType;

            var response = DirectConnectInterface.Instance.InterfacesManager.SendRequest<GetRuntimeDateResponse>(request);
            // Date is copied even when Result is false, so callers must check the return value
            // before using it.
            date = response.Date;
            return response.Result;
        }

        /// <summary>
        /// No local state is held, so there is nothing to clear.
        /// </summary>
        public override void ResetCache()
        {
            //nothing to do here
        }
    }
}
