// Stand-in for Android.Views: views are plain holders of their state (context, layout bounds,
// focus settings, click handlers); nothing is drawn. The Xamarin.Forms platform stand-in builds
// its renderers on these.
using System;
using Android.Content;
using Android.Content.Res;
using Phone;

namespace Android.Views
{
    public enum DescendantFocusability
    {
        BeforeDescendants = 0x20000
    }

    public class View : Java.Lang.Object
    {
        int left, top, right, bottom;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public bool FocusableInTouchMode { get; set; }

        /// <summary>Set through AndroidX.Core.View.ViewCompat.SetBackgroundTintList.</summary>
        internal ColorStateList BackgroundTint { get; set; }

        public event EventHandler Click;

        /// <summary>Host entry point: the person taps the view. False when no handler listens.</summary>
        public bool PerformClick()
        {
            var click = Click;
            if (click == null)
                return false;
            click(this, EventArgs.Empty);
            return true;
        }

        /// <summary>Draw order only; the stand-in screen draws nothing.</summary>
        public void BringToFront()
        {
        }

        /// <summary>Places the view and lets it lay out its content (OnLayout), as Android does.</summary>
        public void Layout(int l, int t, int r, int b)
        {
            var changed = l != left || t != top || r != right || b != bottom;
            left = l;
            top = t;
            right = r;
            bottom = b;
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }

        public void ClearFocus()
        {
        }

        /// <summary>The screen is in touch mode: only a view focusable in touch mode takes focus.</summary>
        public bool RequestFocus() => FocusableInTouchMode;
    }

    public class ViewGroup : View
    {
        public ViewGroup(Context context) : base(context)
        {
        }

        public DescendantFocusability DescendantFocusability { get; set; }

        public class LayoutParams : Java.Lang.Object
        {
            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; }
            public int Height { get; }
        }
    }

    public sealed class Surface : Java.Lang.Object
    {
        internal Surface()
        {
        }
    }

    public interface ISurfaceHolder
    {
        Surface Surface { get; }

        void AddCallback(ISurfaceHolderCallback callback);
    }

    public interface ISurfaceHolderCallback
    {
        void SurfaceChanged(ISurfaceHolder holder, Android.Graphics.Format format, int width, int height);

        void SurfaceCreated(ISurfaceHolder holder);

        void SurfaceDestroyed(ISurfaceHolder holder);
    }

    /// <summary>The holder of a surface view; the stand-in's surface exists at once.</summary>
    internal sealed class SurfaceHolder : ISurfaceHolder
    {
        public Surface Surface { get; } = new Surface();

        public void AddCallback(ISurfaceHolderCallback callback) =>
            MainLoop.Post(() => callback.SurfaceCreated(this));
    }
}

namespace Android.Views.InputMethods
{
    public enum ImeAction
    {
        Done = 6
    }
}
