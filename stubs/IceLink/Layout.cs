// Stand-in for the IceLink media engine (FM.IceLink), which no registry serves: the layout preset and
// the layout manager's bookkeeping of local and remote views; the WPF part places them.
using System.Collections.Generic;
using System.Linq;

namespace FM.IceLink
{
    public enum LayoutMode
    {
        Float,
        FloatLocal
    }

    public enum LayoutAlignment
    {
        BottomRight
    }

    public class LayoutPreset
    {
        /// <summary>
        /// Mode and Alignment are only stored in this stub, and the WPF layout floats the local
        /// view bottom-right whatever they hold, whereas IceLink places views by the mode and
        /// alignment.
        /// </summary>
        public LayoutMode Mode { get; set; }
        public LayoutAlignment Alignment { get; set; }
        public int FloatWidth { get; set; }
        public int FloatHeight { get; set; }
        public double FloatWidthPercent { get; set; }
        public double FloatHeightPercent { get; set; }
        public int FloatMarginX { get; set; }
        public int FloatMarginY { get; set; }
    }

    public abstract class LayoutManager<T> where T : class
    {
        private readonly Dictionary<string, T> _remoteViews = new Dictionary<string, T>();

        protected LayoutPreset Preset { get; private set; }
        protected T LocalView { get; private set; }
        protected T[] RemoteViews => _remoteViews.Values.ToArray();

        public void ApplyPreset(LayoutPreset preset)
        {
            Preset = preset;
            Layout();
        }

        public T GetLocalView() => LocalView;

        public void SetLocalView(T view)
        {
            UnsetLocalView();
            LocalView = view;
            AddView(view);
            Layout();
        }

        public void UnsetLocalView()
        {
            if (LocalView == null) return;
            RemoveView(LocalView);
            LocalView = null;
        }

        public T GetRemoteView(string id) => _remoteViews.TryGetValue(id, out var view) ? view : null;

        public void AddRemoteView(string id, T view)
        {
            RemoveRemoteView(id);
            _remoteViews[id] = view;
            AddView(view);
            Layout();
        }

        public void RemoveRemoteView(string id)
        {
            if (!_remoteViews.TryGetValue(id, out var view)) return;
            _remoteViews.Remove(id);
            RemoveView(view);
            Layout();
        }

        public void RemoveRemoteViews()
        {
            foreach (var id in _remoteViews.Keys.ToArray()) RemoveRemoteView(id);
        }

        protected abstract void AddView(T view);

        protected abstract void RemoveView(T view);

        protected abstract void Layout();
    }
}
