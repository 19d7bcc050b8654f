/*
 * Dialog that collects an IP address, starting as "localhost", through data binding to the window
 * itself, and reports OK or Cancel through DialogResult.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FenreNia.Connect_Configurator
{
    /// <summary>
    /// Interaction logic for TestMobileConnectWindow.xaml
    /// </summary>
    public partial class TestMobileConnectWindow : Window, INotifyPropertyChanged
    {
        private string _ipAddress;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public string IpAddress
        {
            get { return _ipAddress; }

            set
            {
                _ipAddress = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IpAddress"));
                }
            }
        }
        
        public TestMobileConnectWindow()
        {
            InitializeComponent();
            IpAddress = "localhost";

            // Binding paths in the XAML resolve against this window, so IpAddress binds directly.
            DataContext = this;
        }

        private void OnOk(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
