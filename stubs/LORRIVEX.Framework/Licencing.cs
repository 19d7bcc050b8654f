// Stand-in for the maker's licencing library: the service reads and adds licences and
// activations through the data access it is given, and grants nothing by itself.
using System;
using LORRIVEX.Framework.Licencing.Service;
using LORRIVEX.Framework.Licencing.Service.DataAccess;

namespace LORRIVEX.Framework.Licencing
{
    public enum RuntimeDate
    {
        FirstStart
    }

    public class LicencingManager
    {
        public LicencingManager(LicencingService service)
        {
            Service = service;
        }

        public LicencingService Service { get; private set; }
    }
}

namespace LORRIVEX.Framework.Licencing.Service.DataAccess
{
    public abstract class LicenceDataAccessBase
    {
        public abstract string GetHardwareId();
        public abstract string[] GetHardwareIDsOfAllDrives();
        public abstract bool AddLicence(string licenceCode);
        public abstract bool AddActivation(string licenceCode, string hardwareId, string activationCode);
        public abstract string[] GetLicences();
        public abstract string[] GetActivations();
        public abstract string GetSID();
    }

    public abstract class RuntimeDataAccessBase
    {
        public abstract bool SetRuntimeDate(RuntimeDate dateType, DateTime time);
        public abstract bool GetRuntimeDate(RuntimeDate dateType, out DateTime date);
        public abstract void ResetCache();
    }
}

namespace LORRIVEX.Framework.Licencing.Service
{
    /// <summary>
    /// The application id and module name name the product to its data access, which here
    /// serves one product only; without the cache, runtime dates are read afresh every time.
    /// </summary>
    public class LicencingService
    {
        private readonly LicenceDataAccessBase _licenceDataAccess;
        private readonly RuntimeDataAccessBase _runtimeDataAccess;
        private readonly bool _useCache;

        public LicencingService(int applicationId, string moduleName, LicenceDataAccessBase licenceDataAccess, RuntimeDataAccessBase runtimeDataAccess, bool useCache)
        {
            _licenceDataAccess = licenceDataAccess;
            _runtimeDataAccess = runtimeDataAccess;
            _useCache = useCache;
        }

        public string GetHardwareId()
        {
            return _licenceDataAccess.GetHardwareId();
        }

        public string[] GetHardwareIDsOfAllDrives()
        {
            return _licenceDataAccess.GetHardwareIDsOfAllDrives() ?? new string[0];
        }

        public string[] GetLicences()
        {
            return _licenceDataAccess.GetLicences() ?? new string[0];
        }

        public string[] GetActivations()
        {
            return _licenceDataAccess.GetActivations() ?? new string[0];
        }

        public bool AddLicence(string licenceCode)
        {
            return _licenceDataAccess.AddLicence(licenceCode);
        }

        public bool AddActivation(string licenceCode, string hardwareId, string activationCode)
        {
            return _licenceDataAccess.AddActivation(licenceCode, hardwareId, activationCode);
        }

        /// <summary>
        /// Records now as the first start when none is recorded yet.
        /// </summary>
        public DateTime GetFirstStart()
        {
            DateTime firstStart;
            if (!_useCache)
            {
                _runtimeDataAccess.ResetCache();
            }

            if (!_runtimeDataAccess.GetRuntimeDate(RuntimeDate.FirstStart, out firstStart))
            {
                firstStart = DateTime.Now;
                _runtimeDataAccess.SetRuntimeDate(RuntimeDate.FirstStart, firstStart);
            }

            return firstStart;
        }
    }
}
