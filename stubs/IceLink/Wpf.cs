// Stand-in for the IceLink WPF extension (FM.IceLink.Wpf), which no registry serves: a layout manager
// that keeps the views it is given inside a Canvas, an image sink whose view stays blank (no frames
// arrive), and the dispatch helper.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace FM.IceLink.Wpf
{
    public class LayoutManager : LayoutManager<FrameworkElement>
    {
        private readonly Canvas _container;

        public LayoutManager(Canvas container)
        {
            _container = container;
            _container.SizeChanged += (sender, e) => Layout();
        }

        public LayoutManager(Canvas container, LayoutPreset preset) : this(container)
        {
            ApplyPreset(preset);
        }

        protected override void AddView(FrameworkElement view)
        {
            if (!_container.Children.Contains(view)) _container.Children.Add(view);
        }

        protected override void RemoveView(FrameworkElement view) => _container.Children.Remove(view);

        /// <summary>
        /// Remote views share the canvas side by side. The local view floats over them in the
        /// bottom-right corner at the preset's size, or fills the canvas while no preset is applied.
        /// </summary>
        protected override void Layout()
        {
            var width = _container.ActualWidth;
            var height = _container.ActualHeight;

            var remoteViews = RemoteViews;
            for (var i = 0; i < remoteViews.Length; i++)
                Place(remoteViews[i], i * width / remoteViews.Length, 0, width / remoteViews.Length, height);

            if (LocalView == null) return;
            if (Preset == null)
            {
                Place(LocalView, 0, 0, width, height);
                return;
            }

            var floatWidth = Math.Min(width, Preset.FloatWidth > 0 ? Preset.FloatWidth : width * Preset.FloatWidthPercent);
            var floatHeight = Math.Min(height, Preset.FloatHeight > 0 ? Preset.FloatHeight : height * Preset.FloatHeightPercent);
            Place(LocalView,
                Math.Max(0, width - floatWidth - Preset.FloatMarginX),
                Math.Max(0, height - floatHeight - Preset.FloatMarginY),
                floatWidth, floatHeight);
            Panel.SetZIndex(LocalView, 1);
        }

        private static void Place(FrameworkElement view, double left, double top, double width, double height)
        {
            Canvas.SetLeft(view, left);
            Canvas.SetTop(view, top);
            view.Width = width;
            view.Height = height;
        }
    }

    public class ImageSink : ViewSink<Image>
    {
        public ImageSink()
        {
            View = new Image();
        }

        public LayoutScale ViewScale { get; set; }
        public bool ViewMirror { get; set; }
    }

    public static class Utility
    {
        /// <summary>
        /// Runs the action at once on the dispatcher's thread, else queues it there.
        /// </summary>
        public static void DispatchToMainThread(Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess()) action();
            else dispatcher.BeginInvoke(action);
        }
    }
}
