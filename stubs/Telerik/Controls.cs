// Stand-in for Telerik UI for WPF (not served here): buttons, menus, the context menu and the rich
// text box, built on WPF's own controls, with only the members that src/ uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.telerik.com/2008/xaml/presentation", "Telerik.Windows.Controls")]

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source) { }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button { }

    public class RadToggleButton : ToggleButton { }

    public class RadMenu : Menu { }

    public class RadMenuItem : MenuItem
    {
        public static readonly new RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadMenuItem));

        public new event EventHandler<RadRoutedEventArgs> Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
        }
    }

    public class RadContextMenu : ContextMenu
    {
        /// <summary>
        /// Attached to any element: sets that element's own ContextMenu.
        /// </summary>
        public static readonly new DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached(
            "ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
            new PropertyMetadata(null, (d, e) => ((FrameworkElement)d).ContextMenu = (ContextMenu?)e.NewValue));

        public static RadContextMenu? GetContextMenu(DependencyObject element) => (RadContextMenu?)element.GetValue(ContextMenuProperty);

        public static void SetContextMenu(DependencyObject element, RadContextMenu? value) => element.SetValue(ContextMenuProperty, value);
    }

    /// <summary>
    /// Shows the paragraphs of the RadDocument set as its Document.
    /// </summary>
    public class RadRichTextBox : RichTextBox { }

    public static class ParentOfTypeExtensions
    {
        /// <summary>
        /// The nearest ancestor of type T in the visual tree (the logical tree past content
        /// elements), or null.
        /// </summary>
        public static T? ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject? parent = element;
            do
            {
                parent = parent is Visual ? VisualTreeHelper.GetParent(parent) : LogicalTreeHelper.GetParent(parent);
            }
            while (parent != null && parent is not T);

            return (T?)parent;
        }
    }
}
