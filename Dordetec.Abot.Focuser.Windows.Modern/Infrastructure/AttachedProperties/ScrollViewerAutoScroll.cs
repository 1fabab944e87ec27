using System.Windows;
using System.Windows.Controls;

namespace Dordetec.Abot.Focuser.Windows.Modern.Infrastructure.AttachedProperties
{
    /// <summary>
    /// While AutoScroll is true, a ScrollViewer whose content grows scrolls to its end. The growth
    /// event is handled here, so handlers that watch for the user scrolling up do not see it.
    /// </summary>
    public static class ScrollViewerAutoScroll
    {
        public static readonly DependencyProperty AutoScrollProperty = DependencyProperty.RegisterAttached(
            "AutoScroll", typeof(bool), typeof(ScrollViewerAutoScroll),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAutoScrollChanged));

        static ScrollViewerAutoScroll()
        {
            EventManager.RegisterClassHandler(typeof(ScrollViewer), ScrollViewer.ScrollChangedEvent,
                new ScrollChangedEventHandler(OnScrollChanged));
        }

        public static bool GetAutoScroll(DependencyObject element) => (bool)element.GetValue(AutoScrollProperty);

        public static void SetAutoScroll(DependencyObject element, bool value) => element.SetValue(AutoScrollProperty, value);

        private static void OnAutoScrollChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is ScrollViewer scrollViewer && (bool)e.NewValue)
            {
                scrollViewer.ScrollToEnd();
            }
        }

        private static void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            var scrollViewer = (ScrollViewer)sender;
            if (e.ExtentHeightChange != 0 && GetAutoScroll(scrollViewer))
            {
                scrollViewer.ScrollToEnd();
                e.Handled = true;
            }
        }
    }
}
