/*
 * Reports an element's rendered size to a view model through bound commands. Setting either
 * attached command hooks the element's SizeChanged event and sends both sizes at once. Each later
 * resize sends them again, so the model keeps the current size without any code-behind.
 */
using System.Windows;
using System.Windows.Input;

namespace LayoutAddinViews
{
    /// <summary>
    /// Attached commands that receive an element's actual width and height (as doubles) whenever
    /// its size changes.
    /// </summary>
    public static class ViewSize
    {
        public static readonly DependencyProperty WidthCommandProperty = DependencyProperty.RegisterAttached(
            "WidthCommand", typeof(ICommand), typeof(ViewSize), new PropertyMetadata(null, OnCommandChanged));
        public static readonly DependencyProperty HeightCommandProperty = DependencyProperty.RegisterAttached(
            "HeightCommand", typeof(ICommand), typeof(ViewSize), new PropertyMetadata(null, OnCommandChanged));

        public static ICommand GetWidthCommand(DependencyObject obj) { return (ICommand)obj.GetValue(WidthCommandProperty); }
        public static void SetWidthCommand(DependencyObject obj, ICommand value) { obj.SetValue(WidthCommandProperty, value); }
        public static ICommand GetHeightCommand(DependencyObject obj) { return (ICommand)obj.GetValue(HeightCommandProperty); }
        public static void SetHeightCommand(DependencyObject obj, ICommand value) { obj.SetValue(HeightCommandProperty, value); }

        private static void OnCommandChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = obj as FrameworkElement;
            // Only a FrameworkElement has SizeChanged and ActualWidth, so any other object gets no
            // handler.
            if (element == null) return;
            // Removing the handler before adding it keeps exactly one subscription. Without this,
            // setting both commands, or rebinding one, would run each command once per extra
            // subscription on every resize.
            element.SizeChanged -= Element_SizeChanged;
            element.SizeChanged += Element_SizeChanged;
            // Sends the size now, so the command does not wait for a resize. ActualWidth and
            // ActualHeight are 0 until the element has been laid out.
            Send(element);
        }

        private static void Element_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The cast holds because OnCommandChanged attaches this handler only to
            // FrameworkElements.
            Send((FrameworkElement)sender);
        }

        private static void Send(FrameworkElement element)
        {
            // Each command is sent only its own dimension, and only when CanExecute accepts that
            // same value. A null command, for example after clearing the binding, is skipped.
            ICommand cmd = GetWidthCommand(element);
            if (cmd != null && cmd.CanExecute(element.ActualWidth)) cmd.Execute(element.ActualWidth);
            cmd = GetHeightCommand(element);
            if (cmd != null && cmd.CanExecute(element.ActualHeight)) cmd.Execute(element.ActualHeight);
        }
    }
}
