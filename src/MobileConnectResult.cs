/*
 * Carries a service status result and formats it for display. When IsStarted is false, ToString
 * reports only that the service is not started and ignores every other field. Otherwise it lists
 * URL, licensing, activation and device counts, all held as strings, and then the raw response
 * from Message.
 */
namespace FenreNia.Connect_Configurator
{
    public class MobileConnectResult
    {
        public string Message { get; set; }
        public bool IsStarted { get; set; }
        public string Url { get; set; }
        public string IsLicensed { get; set; }
        public string IsActivated { get; set; }
        public string MaxDeviceAmount { get; set; }
        public string CurrentDeviceAmount { get; set; }

        public override string ToString()
        {
            if (!IsStarted)
            {
                return "LORRIVEX Mobile.Connect service is not started.";
            }
            else
            {
                // A null field shows up as empty text, because string concatenation treats null as
                // an empty string.
                return "LORRIVEX Mobile.Connect service is started."
                    + "\nURL: " + Url
                    + "\nLicensed: " + IsLicensed
                    + "\nActivated: " + IsActivated
                    + "\nMax devices: " + MaxDeviceAmount
                    + "\nCurrent devices: " + CurrentDeviceAmount
                    + "\n\nOriginal response:\n" + Message;
            }
        }
    }
}
