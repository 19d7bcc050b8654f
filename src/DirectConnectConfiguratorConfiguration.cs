/*
 * Keeps the configurator's settings in one shared instance, loaded from an XML settings file in
 * the entry assembly's folder. Initialize must run before Instance is read: it builds the object
 * from ConfigFileLocation and loads it once, and later calls do nothing. The remote host and port
 * properties fall back to defaults when no value is stored.
 */
using System.IO;
using LORRIVEX.Framework.Settings;

namespace FenreNia.Connect_Configurator
{
    [SmartAssembly.Attributes.DoNotEncodeStrings]
    public class DirectConnectConfiguratorConfiguration : ApplicationSettings.XmlApplicationSettings
    {
        private static DirectConnectConfiguratorConfiguration _instance;
        private DirectConnectConfiguratorConfiguration(string settingsFile) : base(settingsFile)
        {

        }

        public static DirectConnectConfiguratorConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    // Instance never creates the object itself, because a usable instance also
                    // needs Load, which only Initialize calls.
                    throw new System.SystemException("The instance is not yet initialized. Use the 'Initialize' method to do so.");
                }
                return _instance;
            }
        }

        public static string ConfigFileLocation
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), "DirectConnectConfiguratorApplication.cfg");
            }
        }

        public string ServiceSlotRemoteLocation
        {
            get { return GetStringSetting(
                        "ServiceSlotRemoteLocation", "localhost"); }
            set { GetSetting("ServiceSlotRemoteLocation", "localhost").Value = 
                        value.ToString(); }
        }
        public int ServiceSlotPort
        {
            get { return GetIntSetting("ServiceSlotPort", 8239); }
            // The default is given as text here because GetSetting takes a string default, so it
            // must be kept equal to the integer 8239 used by the getter.
            set { GetSetting("ServiceSlotPort", "8239").Value = value.ToString(); }
        }

        public static void Initialize()
        {
            if (_instance == null)
            {
                _instance = new DirectConnectConfiguratorConfiguration(ConfigFileLocation);
                _instance.Load();
            }
        }

    }
}
