/*
 * Lets XAML tie an ICommand to the SelectionChanged, GotFocus or LostFocus routed event of an
 * element through attached properties. Register pairs each property with one shared handler.
 * Setting a non-null command on a UIElement attaches that handler, and when the event fires the
 * handler reads the current command from the sender and runs it with a null parameter if
 * CanExecute allows.
 */
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace GalroVex
{
    /// <summary>
    /// Runs a view model command when a routed event of the element is raised.
    /// </summary>
    internal static class EventCommand
    {
        public static readonly DependencyProperty SelectionChangedProperty = Register("SelectionChanged", Selector.SelectionChangedEvent);
        public static readonly DependencyProperty GotFocusProperty = Register("GotFocus", UIElement.GotFocusEvent);
        public static readonly DependencyProperty LostFocusProperty = Register("LostFocus", UIElement.LostFocusEvent);

        public static ICommand GetSelectionChanged(DependencyObject element) { return (ICommand)element.GetValue(SelectionChangedProperty); }
        public static void SetSelectionChanged(DependencyObject element, ICommand value) { element.SetValue(SelectionChangedProperty, value); }
        public static ICommand GetGotFocus(DependencyObject element) { return (ICommand)element.GetValue(GotFocusProperty); }
        public static void SetGotFocus(DependencyObject element, ICommand value) { element.SetValue(GotFocusProperty, value); }
        public static ICommand GetLostFocus(DependencyObject element) { return (ICommand)element.GetValue(LostFocusProperty); }
        public static void SetLostFocus(DependencyObject element, ICommand value) { element.SetValue(LostFocusProperty, value); }

        private static DependencyProperty Register(string name, RoutedEvent routedEvent)
        {
            // Declared as null first so the handler lambda can capture the variable. It is
            // assigned before any event can reach the handler.
            DependencyProperty property = null;
            RoutedEventHandler handler = (sender, args) =>
            {
                var command = (ICommand)((DependencyObject)sender).GetValue(property);
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            };
            property = DependencyProperty.RegisterAttached(name, typeof(ICommand), typeof(EventCommand), new PropertyMetadata(null, (d, e) =>
            {
                var element = d as UIElement;
                if (element == null) return;
                // Removing before adding keeps at most one handler per element when the command is
                // replaced, and setting null leaves the element detached. Elements that are not
                // UIElements are ignored.
                element.RemoveHandler(routedEvent, handler);
                if (e.NewValue != null)
                    element.AddHandler(routedEvent, handler);
            }));
            return property;
        }
    }
}
