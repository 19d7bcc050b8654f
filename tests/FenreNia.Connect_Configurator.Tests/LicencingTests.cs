/*
 * Tests the licence dialog model, built from LicencingService with the connect data and runtime
 * access classes, and the runtime date store.
 */
using System;
using LORRIVEX.Framework.Licencing;
using LORRIVEX.Framework.Licencing.Service;
using LORRIVEX.Framework.UI.ViewModels.Licencing;
using Xunit;

namespace FenreNia.Connect_Configurator.Tests
{
    [Collection("service")]
    public class LicencingTests
    {
        public LicencingTests(ServiceFixture service)
        {
        }

        [Fact]
        public void TheLicenceDialogShowsTheServiceDataAndItsRefusal()
        {
            // Joined as MainWindow.OpenLicencing joins them.
            var model = new LicencingViewModel(new LicencingManager(new LicencingService(ApplicationContext.Instance.ApplicationId, "", new DirectConnectLicenseDataAccess(), new DirectConnectLicencingRuntimeAccess(), false)));

            // A new access object gives the same hardware id, so the id must be stable across
            // instances and not empty.
            Assert.Equal(new DirectConnectLicenseDataAccess().GetSID(), model.HardwareId);
            Assert.NotEmpty(model.HardwareId);
            Assert.Empty(model.Licences);

            model.LicenceCode = "ABCD-EFGH";
            // A code the service refuses gives false and a ResultText containing "refused"; the
            // next line checks the same refusal on the data access directly.
            Assert.False(model.AddLicence());
            Assert.Contains("refused", model.ResultText);
            Assert.False(new DirectConnectLicenseDataAccess().AddActivation("ABCD-EFGH", model.HardwareId, "1234"));
        }

        [Fact]
        public void ARuntimeDateSetIsReadBack()
        {
            var access = new DirectConnectLicencingRuntimeAccess();
            var date = new DateTime(2026, 3, 1, 8, 30, 0);

            // The round trip must keep the time of day as well as the date.
            Assert.True(access.SetRuntimeDate(RuntimeDate.FirstStart, date));
            DateTime read;
            Assert.True(access.GetRuntimeDate(RuntimeDate.FirstStart, out read));
            Assert.Equal(date, read);
        }
    }
}
