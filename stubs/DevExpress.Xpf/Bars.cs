// Stand-in for DevExpress's WPF toolbar and theme manager: plain WPF controls, no theming.
using System;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/bars", "DevExpress.Xpf.Bars")]

namespace DevExpress.Xpf.Core
{
    /// <summary>
    /// Keeps the chosen theme's name; the plain WPF controls here have no themes to apply.
    /// </summary>
    public static class ThemeManager
    {
        public static string ApplicationThemeName { get; set; }
        public static bool EnableDPICorrection { get; set; }
    }

    public class Theme
    {
        public static readonly Theme MetropolisLight = new Theme("MetropolisLight");

        public Theme(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

namespace DevExpress.Xpf.Bars
{
    public class ItemClickEventArgs : EventArgs
    {
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    public class ToolBarControl : ToolBar
    {
    }

    public class BarButtonItem : Button
    {
        public event ItemClickEventHandler ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }

    public class BarCheckItem : ToggleButton
    {
        public event ItemClickEventHandler ItemClick;

        protected override void OnClick()
        {
            base.OnClick();
            ItemClick?.Invoke(this, new ItemClickEventArgs());
        }
    }
}
