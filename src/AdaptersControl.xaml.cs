/*
 * A WPF control for editing adapter configuration. A view model loads the adapters, and each time
 * the selection changes, this control clears the general and terminal configuration editors and
 * reloads them from that adapter's XML. Editing either editor, or adding or removing a terminal,
 * sets the model's unsaved-changes flag. Save writes each editor's non-blank XML back through the
 * model under the selected adapter's name. Adding a terminal takes two steps: the button fills a
 * popup menu with prototypes, and clicking one adds its XML as a new group in the terminal tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LORRIVEX.Direct.Connect.Commands;
using LORRIVEX.Utils.ConfigManager2;
using LORRIVEX.Logging;
using System.Xml;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// Adapters configuration
    /// </summary>
    public partial class AdaptersControl : UserControl
    {
        #region Members

        /// <summary>
        /// View model shared by every handler here; it is created in the constructor and disposed
        /// when the control unloads.
        /// </summary>
        private AdaptersViewModel _model;

        #endregion

        #region Constructor

        public AdaptersControl()
        {
            InitializeComponent();

            _model = new AdaptersViewModel(this.Dispatcher);
            // The handler is subscribed before the adapters load, so it is already in place for
            // any selection change the load causes.
            _model.SelectedAdapterChanged += OnSelectedAdapterChanged;

            this.DataContext = _model;
            // The model stays subscribed to the application context until it is disposed.
            this.Unloaded += (sender, e) => _model.Dispose();

            // register for modification on UI controls
            uiGeneralConfig.ValueChanged += OnConfigChanged;
            // Both editors share one handler, which only marks the selected adapter as changed.
            uiTerminalConfig.ValueChanged += OnConfigChanged;

            // load list of adapters
            LoadAdapters();

            // A static setting on ConfigurationGroupInfo, rebuilt with a new dictionary each time
            // a control is constructed. Keys are element names, and values are templates with
            // placeholders in braces.
            ConfigurationGroupInfo.DisplayNameMasks = new Dictionary<string, string>();
            ConfigurationGroupInfo.DisplayNameMasks.Add("terminal", "{Name} {Remote location}:{Port}");
            ConfigurationGroupInfo.DisplayNameMasks.Add("mobileTerminal", "{Name}");
        }

        #endregion

        #region Methods

        /// <summary>
        /// The constructor does not wait here; it carries on past the first incomplete await inside
        /// LoadAdaptersAsync.
        /// </summary>
        private async void LoadAdapters()
        {
            await _model.LoadAdaptersAsync();
        }

        private void OnConfigChanged(object sender, EventArgs e)
        {
            _model.SelectedAdapterHasChanges = true;
        }

        /// <summary>
        /// Event handler invoked on SelectedAdapterChanged event
        /// </summary>
        void OnSelectedAdapterChanged(object sender, EventArgs e)
        {
            // Both sections are cleared, so a section the new adapter lacks stays empty instead
            // of showing (and saving) the previous adapter's content.
            uiGeneralConfig.ClearConfiguration();
            // The second argument is true for the general editor and false for the terminal
            // editor.
            if (_model.HasGeneralConfiguration)
            {
                uiGeneralConfig.LoadConfigurationXML(_model.GeneralConfiguration, true);
            }

            uiTerminalConfig.ClearConfiguration();
            if (_model.HasTerminalConfiguration)
            {
                uiTerminalConfig.LoadConfigurationXML(_model.TerminalConfiguration, false);
            }
        }

        /// <summary>
        /// Handler for Save button
        /// </summary>
        void SaveConfiguration(object sender, RoutedEventArgs e)
        {
            try
            {
                // The flag is cleared before writing, and the catch sets it again. If the general
                // save succeeds but the terminal save throws, the adapter is still marked as
                // unsaved.
                _model.SelectedAdapterHasChanges = false;

                // save general configuration
                if (uiGeneralConfig != null)
                {
                    string configXml = uiGeneralConfig.GetConfigurationXML();
                    // Blank XML is skipped, so an editor with nothing loaded does not overwrite
                    // the stored configuration with an empty one.
                    if (!String.IsNullOrWhiteSpace(configXml))
                    {
                        _model.SaveGeneralConfiguration(_model.SelectedAdapter.Name, configXml);
                    }
                }

                // save terminal configuration
                if (uiTerminalConfig != null)
                {
                    string configXml = uiTerminalConfig.GetConfigurationXML();
                    if (!String.IsNullOrWhiteSpace(configXml))
                    {
                        _model.SaveTerminalConfiguration(_model.SelectedAdapter.Name, configXml);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a missing selected adapter, is logged with an empty
                // message and then shown to the user.
                ApplicationLogger.LogError("", ex);

                _model.SelectedAdapterHasChanges = true;
                MessageBox.Show("The configuration could not be saved.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handler for Add Terminal button
        /// </summary>
        async void AddTerminal(object sender, RoutedEventArgs e)
        {
            // The popup menu is cleared and rebuilt on every click, so it always lists the
            // prototypes the model returns at that moment.
            try
            {
                // clear existing items
                uiTerminals.Items.Clear();

                // get list of prototypes
                IEnumerable<KeyValuePair<string, string>> prototypes = await _model.GetTerminalPrototypesAsync();

                // add new items as menu items
                MenuItem mi;
                // Each prototype's key is its display name and its value is an XML fragment. The
                // fragment is stored in the menu item's Tag for AddSelectedTerminal to read.
                foreach (KeyValuePair<string, string> prototype in prototypes)
                {
                    mi = new MenuItem();
                    mi.Header = prototype.Key;                      // display name
                    mi.Tag = prototype.Value;                       // xml content
                    mi.Click += AddSelectedTerminal;

                    uiTerminals.Items.Add(mi);
                }

                uiTerminals.IsOpen = true;
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                MessageBox.Show("The terminal could not be added.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handler for adding the selected terminal from the list of proposed terminals
        /// </summary>
        void AddSelectedTerminal(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem mi = sender as MenuItem;
                // An item with an empty header does nothing. A null Tag throws on the next lines
                // and ends in the catch.
                if (mi.Header != null && !String.IsNullOrEmpty(mi.Header.ToString()))
                {
                    string terminal = mi.Header.ToString();             // display name of terminal
                    string fragment = mi.Tag.ToString();                // xml config content

                    // If no configuration is loaded in the terminal editor, the click is ignored
                    // and the changed flag stays as it was.
                    if (uiTerminalConfig.ConfigManager != null && uiTerminalConfig.ConfigManager.RootNode != null)
                    {
                        // get the corresponding node for the selected terminal
                        ConfigurationGroupInfo terminalGroup = uiTerminalConfig.ConfigManager.RootNode.ChildNodes.SingleOrDefault(x => x.ElementName == terminal) as ConfigurationGroupInfo;
                        // SingleOrDefault throws if two root children share the name, and that
                        // error ends in the catch. Otherwise one group per terminal name is
                        // created once and reused, so repeated adds land under it.
                        if (terminalGroup == null)
                        {
                            // add new group node for description element
                            terminalGroup = new ConfigurationGroupInfo() { DisplayName = terminal, ElementName = terminal, Type = ConfigurationItemTypes.Group };
                            uiTerminalConfig.ConfigManager.AddCategory(uiTerminalConfig.ConfigManager.RootNode, terminalGroup);
                        }

                        // build new configuration node
                        XmlDocument subnodeDoc = new XmlDocument();
                        // Malformed XML throws here. By this point a newly created terminal group
                        // has already been added, so it stays in the tree, empty.
                        subnodeDoc.LoadXml(fragment);

                        // For example, the fragment <settings><port>1</port></settings> becomes a
                        // group named "settings" holding one field item built from the port
                        // element, placed under the terminal group.
                        ConfigurationGroupInfo rootGroup = new ConfigurationGroupInfo() { DisplayName = subnodeDoc.DocumentElement.Name, ElementName = subnodeDoc.DocumentElement.Name, Type = ConfigurationItemTypes.Group };
                        foreach (XmlNode node in subnodeDoc.DocumentElement.ChildNodes)
                        {
                            ConfigurationItemInfo item = new ConfigurationItemInfo(node);
                            item.ParentItem = rootGroup;

                            rootGroup.AddFieldNode(item);
                        }

                        uiTerminalConfig.ConfigManager.AddCategory(terminalGroup, rootGroup);

                        // The tree is redrawn so the new nodes appear.
                        uiTerminalConfig.RefreshTree();

                        _model.SelectedAdapterHasChanges = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                MessageBox.Show("The terminal could not be added.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Handler for Remove Terminal button
        /// </summary>
        void RemoveTerminal(object sender, RoutedEventArgs e)
        {
            try
            {
                // Whatever group is selected in the tree is the one removed; nothing here checks
                // that it is a terminal group.
                if (uiTerminalConfig.ConfigManager != null && uiTerminalConfig.TreeControl != null && uiTerminalConfig.TreeControl.SelectedGroup != null)
                {
                    // Answering No leaves the tree and the changed flag untouched.
                    if (MessageBox.Show("Are you sure you want to remove this terminal?", "Remove terminal", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                    {
                        uiTerminalConfig.ConfigManager.RemoveCategory(uiTerminalConfig.TreeControl.SelectedGroup);

                        uiTerminalConfig.RefreshTree();

                        _model.SelectedAdapterHasChanges = true;
                    }
                }
            }
            catch (Exception ex)
            {
                ApplicationLogger.LogError("", ex);
                MessageBox.Show("The terminal could not be removed.\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
