// Stand-in for the commercial ribbon and outlook-bar controls (Infragistics.Windows.*), which no
// registry serves: small working WPF controls, each built on the nearest WPF control, with only
// the members the module's code and XAML use.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://infragistics.com/Ribbon", "Infragistics.Windows.Ribbon")]
[assembly: XmlnsDefinition("http://infragistics.com/OutlookBar", "Infragistics.Windows.OutlookBar")]

namespace Infragistics.Windows
{
    public static class Utilities
    {
        /// <summary>
        /// Walks up from <paramref name="descendant"/> to the first ancestor of
        /// <paramref name="type"/>, or null. The visual tree is followed; where it ends and
        /// <paramref name="useLogicalParent"/> is set, the logical parent is taken instead.
        /// </summary>
        public static DependencyObject GetAncestorFromType(DependencyObject descendant, Type type, bool useLogicalParent)
        {
            DependencyObject current = descendant;
            while (current != null)
            {
                DependencyObject parent = current is Visual ? VisualTreeHelper.GetParent(current) : null;
                if (parent == null && useLogicalParent)
                {
                    parent = LogicalTreeHelper.GetParent(current);
                }
                if (parent != null && type.IsInstanceOfType(parent))
                {
                    return parent;
                }
                current = parent;
            }
            return null;
        }
    }
}

namespace Infragistics.Windows.Ribbon
{
    /// <summary>The ribbon: a tab control whose tabs are the ribbon's tabs.</summary>
    public class XamRibbon : TabControl
    {
        public ItemCollection Tabs
        {
            get { return Items; }
        }
    }

    /// <summary>A ribbon tab that lays its groups out in a row.</summary>
    [ContentProperty("Groups")]
    public class RibbonTabItem : TabItem
    {
        private readonly StackPanel _groups = new StackPanel { Orientation = Orientation.Horizontal };

        public RibbonTabItem()
        {
            Content = _groups;
        }

        public UIElementCollection Groups
        {
            get { return _groups.Children; }
        }
    }

    /// <summary>A group of tools on a ribbon tab.</summary>
    public class RibbonGroup : ItemsControl
    {
    }

    /// <summary>A panel that stacks its tools in columns.</summary>
    public class ToolVerticalWrapPanel : WrapPanel
    {
        public ToolVerticalWrapPanel()
        {
            Orientation = Orientation.Vertical;
        }
    }

    /// <summary>A combo box that raises SelectedItemChanged whenever its selection changes.</summary>
    public class ComboEditorTool : ComboBox
    {
        public event RoutedPropertyChangedEventHandler<object> SelectedItemChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            var handler = SelectedItemChanged;
            if (handler != null)
            {
                object oldItem = e.RemovedItems.Count > 0 ? e.RemovedItems[0] : null;
                handler(this, new RoutedPropertyChangedEventArgs<object>(oldItem, SelectedItem));
            }
        }
    }

    /// <summary>A toggle button that shows its large image above its caption.</summary>
    public class ToggleButtonTool : ToggleButton
    {
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
            "Caption", typeof(string), typeof(ToggleButtonTool),
            new PropertyMetadata(null, (d, e) => ((ToggleButtonTool)d)._caption.Text = (string)e.NewValue));

        public static readonly DependencyProperty LargeImageProperty = DependencyProperty.Register(
            "LargeImage", typeof(ImageSource), typeof(ToggleButtonTool),
            new PropertyMetadata(null, (d, e) => ((ToggleButtonTool)d)._image.Source = (ImageSource)e.NewValue));

        private readonly TextBlock _caption = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center };
        private readonly Image _image = new Image { Width = 32, Height = 32 };

        public ToggleButtonTool()
        {
            var panel = new StackPanel();
            panel.Children.Add(_image);
            panel.Children.Add(_caption);
            Content = panel;
        }

        public string Caption
        {
            get { return (string)GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        public ImageSource LargeImage
        {
            get { return (ImageSource)GetValue(LargeImageProperty); }
            set { SetValue(LargeImageProperty, value); }
        }
    }

    public class RadioButtonTool : RadioButton
    {
    }

    public class ButtonTool : Button
    {
    }
}

namespace Infragistics.Windows.OutlookBar
{
    /// <summary>The outlook bar: a tab control whose tabs are its groups, shown at the bottom.</summary>
    public class XamOutlookBar : TabControl
    {
        public XamOutlookBar()
        {
            TabStripPlacement = Dock.Bottom;
        }

        public ItemCollection Groups
        {
            get { return Items; }
        }
    }

    public class OutlookBarGroup : TabItem
    {
    }
}
