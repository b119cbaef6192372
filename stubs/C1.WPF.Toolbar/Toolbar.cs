// Stand-in for the ComponentOne C1Toolbar control, which no package registry serves.
// Plain WPF containers and buttons with the names the XAML uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.componentone.com/winfx/2006/xaml", "C1.WPF.Toolbar")]

namespace C1.WPF.Toolbar
{
    /// <summary>The toolbar: a stack of its tab items.</summary>
    public class C1Toolbar : ItemsControl
    {
    }

    /// <summary>One toolbar page: its groups side by side.</summary>
    public class C1ToolbarTabItem : ItemsControl
    {
        public C1ToolbarTabItem()
        {
            ItemsPanel = C1ToolbarGroup.Row;
        }
    }

    /// <summary>A group of buttons and other controls side by side.</summary>
    public class C1ToolbarGroup : ItemsControl
    {
        internal static readonly ItemsPanelTemplate Row = MakeRow();

        public C1ToolbarGroup()
        {
            ItemsPanel = Row;
        }

        private static ItemsPanelTemplate MakeRow()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            var template = new ItemsPanelTemplate(panel);
            template.Seal();
            return template;
        }
    }

    /// <summary>A toolbar button: a plain button that runs its Command.</summary>
    public class C1ToolbarButton : Button
    {
    }

    /// <summary>A toolbar command: a routed command that the owning control binds by its resource key.</summary>
    public class C1ToolbarCommand : RoutedUICommand
    {
    }
}
