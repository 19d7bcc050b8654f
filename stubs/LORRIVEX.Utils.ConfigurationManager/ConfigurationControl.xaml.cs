// Stand-in for the maker's configuration control: loads an XML configuration into a
// ConfigManager, shows it, and gives back the edited tree as XML.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORRIVEX.Utils.ConfigManager2;

namespace LORRIVEX.Utils.ConfigurationManager.Wpf
{
    public class ConfigurationTree : TreeView
    {
        public ConfigurationGroupInfo SelectedGroup
        {
            get { return SelectedItem as ConfigurationGroupInfo; }
        }
    }

    public partial class ConfigurationControl : UserControl
    {
        public ConfigurationControl()
        {
            InitializeComponent();
            ConfigManager = new ConfigManager();
        }

        /// <summary>
        /// Raised when the user edits a value.
        /// </summary>
        public event EventHandler ValueChanged;

        public ConfigManager ConfigManager { get; private set; }

        public ConfigurationTree TreeControl
        {
            get { return uiTree; }
        }

        public void ClearConfiguration()
        {
            ConfigManager.Clear();
            RefreshTree();
        }

        public void LoadConfigurationXML(string xml, bool expand)
        {
            ConfigManager.Load(xml);
            uiTree.ItemContainerStyle = new Style(typeof(TreeViewItem)) { Setters = { new Setter(TreeViewItem.IsExpandedProperty, expand) } };
            RefreshTree();
        }

        public string GetConfigurationXML()
        {
            return ConfigManager.GetXml();
        }

        public void RefreshTree()
        {
            uiTree.ItemsSource = ConfigManager.RootNode == null ? null : new[] { ConfigManager.RootNode };
            uiFields.ItemsSource = null;
        }

        private void OnSelectedGroupChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            uiFields.ItemsSource = uiTree.SelectedGroup == null ? null : uiTree.SelectedGroup.Fields;
        }

        private void OnValueChanged(object sender, DataTransferEventArgs e)
        {
            ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
