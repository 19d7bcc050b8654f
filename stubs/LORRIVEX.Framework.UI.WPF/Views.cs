// Stand-in for the maker's WPF framework: plain WPF windows and controls bound to the view
// models of LORRIVEX.Framework.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using LORRIVEX.Framework.UI.ViewModels;
using LORRIVEX.Framework.UI.ViewModels.Diagnostics.Interfaces;
using LORRIVEX.Framework.UI.ViewModels.Licencing;

namespace LORRIVEX.Framework.UI.WPF
{
    public class ViewBase : Window
    {
        /// <summary>
        /// Adds a text line showing the label and the data context's value at path.
        /// </summary>
        internal static TextBlock AddLine(Panel panel, string label, string path)
        {
            var line = new TextBlock { Margin = new Thickness(0, 2, 0, 2), TextWrapping = TextWrapping.Wrap };
            line.SetBinding(TextBlock.TextProperty, new Binding(path) { StringFormat = label + "{0}" });
            panel.Children.Add(line);
            return line;
        }

        internal static void AddList(Panel panel, string label, string path)
        {
            panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 8, 0, 0) });
            var list = new ItemsControl();
            list.SetBinding(ItemsControl.ItemsSourceProperty, path);
            panel.Children.Add(list);
        }

        internal static void AddInput(Panel panel, string label, string path, string buttonText, Action onClick)
        {
            panel.Children.Add(new TextBlock { Text = label, Margin = new Thickness(0, 8, 0, 2) });
            var input = new TextBox();
            input.SetBinding(TextBox.TextProperty, new Binding(path) { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            panel.Children.Add(input);
            var button = new Button { Content = buttonText, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 4, 0, 0), Padding = new Thickness(8, 2, 8, 2) };
            button.Click += (sender, e) => onClick();
            panel.Children.Add(button);
        }
    }
}

namespace LORRIVEX.Framework.UI.WPF.Views
{
    /// <summary>
    /// The application's name, version and release date, and the model's current text. As a
    /// splash it has no frame.
    /// </summary>
    public class AboutView : ViewBase
    {
        public AboutView(IAboutViewModel model)
        {
            DataContext = model;
            Title = model.ApplicationName;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            if (model.IsSplash)
            {
                WindowStyle = WindowStyle.None;
            }

            var panel = new StackPanel { Margin = new Thickness(24), MinWidth = 300 };
            panel.Children.Add(new TextBlock { Text = model.ApplicationName, FontSize = 18, Margin = new Thickness(0, 0, 0, 8) });
            AddLine(panel, "Version ", "Version");
            AddLine(panel, "Released ", "ReleaseDate");
            AddLine(panel, "", "CurrentText");
            Content = panel;
        }

        /// <summary>
        /// Closes the view from any thread, through its own dispatcher.
        /// </summary>
        public void CloseView()
        {
            Dispatcher.BeginInvoke(new Action(Close));
        }
    }
}

namespace LORRIVEX.Framework.UI.WPF.Licencing
{
    public class LicenceView : ViewBase
    {
        public LicenceView(LicencingViewModel model)
        {
            DataContext = model;
            Title = "Licencing";
            Width = 500;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var panel = new StackPanel { Margin = new Thickness(12) };
            AddLine(panel, "Hardware id: ", "HardwareId");
            AddLine(panel, "First start: ", "FirstStart");
            AddList(panel, "Drives:", "DriveIds");
            AddList(panel, "Licences:", "Licences");
            AddList(panel, "Activations:", "Activations");
            AddInput(panel, "Licence code:", "LicenceCode", "Add licence", () => Run(model.AddLicence));
            AddInput(panel, "Activation code:", "ActivationCode", "Add activation", () => Run(model.AddActivation));
            AddLine(panel, "", "ResultText").FontWeight = FontWeights.Bold;
            Content = panel;
        }

        private static void Run(Func<bool> add)
        {
            try
            {
                add();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}

namespace LORRIVEX.Framework.UI.WPF.Diagnostics
{
    /// <summary>
    /// The model's log lines, read again by the Reload button; the header defaults to the
    /// logging configuration file.
    /// </summary>
    public class LogViewer : UserControl
    {
        public LogViewer(ILogViewModel model, string header)
        {
            DataContext = model;
            var panel = new DockPanel();
            var top = new DockPanel { Margin = new Thickness(4) };
            var reload = new Button { Content = "Reload", Padding = new Thickness(8, 2, 8, 2) };
            reload.Click += (sender, e) => model.Reload();
            DockPanel.SetDock(reload, Dock.Right);
            top.Children.Add(reload);
            top.Children.Add(new TextBlock { Text = header ?? model.ConfigFile, VerticalAlignment = VerticalAlignment.Center });
            DockPanel.SetDock(top, Dock.Top);
            panel.Children.Add(top);
            var lines = new ListBox { FontFamily = new System.Windows.Media.FontFamily("Consolas") };
            lines.SetBinding(ItemsControl.ItemsSourceProperty, "Lines");
            panel.Children.Add(lines);
            Content = panel;
        }
    }
}
