// Stand-in for the maker's framework: the application context interface, its enums and the
// language helper that the configurator's ApplicationContext uses.
using System;
using System.Globalization;
using System.Threading;

namespace LORRIVEX.Framework
{
    public enum GantnerBusinessAreas
    {
        System
    }

    public enum Milestones
    {
        Release
    }
}

namespace LORRIVEX.Framework.ApplicationContext
{
    public interface IApplicationContext
    {
        int ApplicationId { get; }
        string ApplicationName { get; }
        GantnerBusinessAreas BusinessArea { get; }
        CultureInfo CurrentCulture { get; set; }
        Milestones CurrentMilestone { get; }
        string CurrentVersion { get; }
        DateTime ReleaseDate { get; }
        DateTime VersionExpiration { get; }
    }
}

namespace LORRIVEX.Framework.Helpers
{
    public class Language
    {
        public Language(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
        }

        public CultureInfo CultureInfo { get; private set; }
    }

    /// <summary>
    /// Setting a language makes its culture the culture of the current thread and the default for
    /// new threads.
    /// </summary>
    public class LocalizationHelper
    {
        private static readonly LocalizationHelper _instance = new LocalizationHelper();
        private Language _selectedLanguage = new Language(CultureInfo.CurrentCulture);

        public static LocalizationHelper Instance
        {
            get { return _instance; }
        }

        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            set
            {
                _selectedLanguage = value;
                Thread.CurrentThread.CurrentCulture = value.CultureInfo;
                Thread.CurrentThread.CurrentUICulture = value.CultureInfo;
                CultureInfo.DefaultThreadCurrentCulture = value.CultureInfo;
                CultureInfo.DefaultThreadCurrentUICulture = value.CultureInfo;
            }
        }
    }
}
