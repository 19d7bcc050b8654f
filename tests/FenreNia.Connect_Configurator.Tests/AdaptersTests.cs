/*
 * Tests of AdaptersViewModel against the shared service: selecting an adapter raises
 * SelectedAdapterChanged once and loads its general and terminal configuration XML, and
 * configurations saved by adapter name come back on the next selection. An unknown name throws
 * with the service's text and leaves both configuration flags false, and terminal prototypes stay
 * empty until an adapter is selected. Each test builds its own model on the current thread's
 * Dispatcher.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using LORRIVEX.Direct.Connect.Commands;
using Xunit;

namespace FenreNia.Connect_Configurator.Tests
{
    [Collection("service")]
    public class AdaptersTests
    {
        /// <summary>
        /// xUnit hands in the collection's ServiceFixture, which has already started the service
        /// and pointed the settings at it before any test here runs.
        /// </summary>
        public AdaptersTests(ServiceFixture service)
        {
        }

        [Fact]
        public void SelectingAnAdapterLoadsBothConfigurations()
        {
            var model = new AdaptersViewModel(Dispatcher.CurrentDispatcher);
            var changed = 0;
            model.SelectedAdapterChanged += (sender, e) => changed++;

            // The assertions follow the set with no await, so the event and both loads are
            // expected to be finished when the setter returns.
            model.SelectedAdapter = new AdapterInfo { Name = "AccessControl" };

            Assert.Equal(1, changed);
            Assert.True(model.HasGeneralConfiguration);
            Assert.Contains("<PollInterval", model.GeneralConfiguration);
            Assert.True(model.HasTerminalConfiguration);
            Assert.Contains("<mobileTerminal>", model.TerminalConfiguration);
        }

        [Fact]
        public void SavedConfigurationsAreShownOnTheNextSelection()
        {
            var model = new AdaptersViewModel(Dispatcher.CurrentDispatcher);
            var general = "<generalConfiguration><LockerCount>12</LockerCount></generalConfiguration>";
            var terminals = "<terminalConfiguration><terminals /></terminalConfiguration>";

            // Both saves come before the selection, and the selection must return each string
            // unchanged, not only similar XML.
            model.SaveGeneralConfiguration("Lockers", general);
            model.SaveTerminalConfiguration("Lockers", terminals);
            model.SelectedAdapter = new AdapterInfo { Name = "Lockers" };

            Assert.Equal(general, model.GeneralConfiguration);
            Assert.Equal(terminals, model.TerminalConfiguration);
        }

        [Fact]
        public void AnUnknownAdapterIsRefusedWithTheServiceText()
        {
            var model = new AdaptersViewModel(Dispatcher.CurrentDispatcher);

            // xUnit's Assert.Throws matches the exact type, so a subclass of Exception would fail
            // this test.
            var error = Assert.Throws<Exception>(() => model.SaveGeneralConfiguration("Nowhere", "<x />"));
            Assert.Contains("Unknown adapter 'Nowhere'", error.Message);

            model.SelectedAdapter = new AdapterInfo { Name = "Nowhere" };
            Assert.False(model.HasGeneralConfiguration);
            Assert.False(model.HasTerminalConfiguration);
        }

        [Fact]
        public async Task TerminalPrototypesComeFromTheSelectedAdapter()
        {
            var model = new AdaptersViewModel(Dispatcher.CurrentDispatcher);
            // With no adapter selected the call still completes and yields an empty collection
            // rather than throwing.
            Assert.Empty(await model.GetTerminalPrototypesAsync());

            model.SelectedAdapter = new AdapterInfo { Name = "AccessControl" };
            var prototypes = await model.GetTerminalPrototypesAsync();

            // Copying the keys into a SortedSet removes any dependence on dictionary order;
            // exactly these two keys must be present, no more.
            Assert.Equal(new[] { "mobileTerminals", "terminals" }, new System.Collections.Generic.SortedSet<string>(prototypes.Keys));
            Assert.Contains("<terminal>", prototypes["terminals"]);
        }
    }
}
