using System.Windows;
using System.Windows.Controls;

namespace NextDesignerWPF.Components
{
    /// <summary>
    /// Puts one shared control (the viewer, the map, the Helix viewport) into a Border of whichever
    /// view is loaded, taking it out of the Border that held it before.
    /// </summary>
    public static class ControlHost
    {
        public static readonly DependencyProperty ControlProperty = DependencyProperty.RegisterAttached(
            "Control", typeof(UIElement), typeof(ControlHost), new PropertyMetadata(null, OnControlChanged));

        public static UIElement GetControl(DependencyObject host) => (UIElement)host.GetValue(ControlProperty);

        public static void SetControl(DependencyObject host, UIElement value) => host.SetValue(ControlProperty, value);

        private static void OnControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (Border)d;
            host.Loaded -= OnLoaded;
            host.Loaded += OnLoaded;
            OnLoaded(host, null);
        }

        private static void OnLoaded(object sender, RoutedEventArgs e)
        {
            var host = (Border)sender;
            var control = GetControl(host);
            if (host.Child == control) return;
            if (control is FrameworkElement element && element.Parent is Border previous)
                previous.Child = null;
            host.Child = control;
        }
    }
}
