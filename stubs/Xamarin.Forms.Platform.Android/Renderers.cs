// Stand-in for Xamarin.Forms.Platform.Android's renderer bases: a renderer keeps its element and
// native control and hears the element's property changes; nothing is drawn.
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer : IRegisterable
    {
        VisualElement Element { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context)
        {
        }

        public TElement Element { get; private set; }

        VisualElement IVisualElementRenderer.Element => Element;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnElementPropertyChanged;
            Element = (TElement)element;
            if (Element != null) Element.PropertyChanged += OnElementPropertyChanged;
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>Called by a native layout pass; the stand-in screen lays nothing out.</summary>
        protected virtual void OnLayout(bool changed, int l, int t, int r, int b)
        {
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected void SetNativeControl(TNativeView control)
        {
            // Only stores the control. Xamarin.Forms' version also adds it to this view group as a
            // child.
            Control = control;
        }
    }

    public class EditorRenderer : ViewRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new global::Android.Widget.EditText(Context));
        }
    }

    public class WebViewRenderer : ViewRenderer<WebView, global::Android.Webkit.WebView>
    {
        public WebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            if (Control == null) SetNativeControl(new global::Android.Webkit.WebView(Context));
        }
    }

    /// <summary>An effect on Android: the element's native container and control.</summary>
    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }

    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color color)
        {
            return new global::Android.Graphics.Color((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255), (int)(color.A * 255));
        }
    }

    public static class ResourceManager
    {
        /// <summary>The app's image of that name; nothing is drawn on the stand-in screen.</summary>
        public static global::Android.Graphics.Drawables.Drawable GetDrawable(global::Android.Content.Res.Resources resources, string name)
        {
            // Gives a new empty drawable for any name, even one the app has no image for.
            // Xamarin.Forms' version looks the name up among the app's drawable resources.
            return new global::Android.Graphics.Drawables.Drawable();
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>Renderers written without a context constructor are shown in the activity's context.</summary>
    public abstract class ViewRenderer<TView, TNativeView> : Xamarin.Forms.Platform.Android.ViewRenderer<TView, TNativeView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer() : base(Platform.Context)
        {
        }
    }

    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        public NavigationPageRenderer(Context context) : base(context)
        {
        }

        /// <summary>The renderer carries out the navigation page's pushes and pops.</summary>
        protected override void OnElementChanged(ElementChangedEventArgs<NavigationPage> e)
        {
            base.OnElementChanged(e);
            if (e.OldElement is INavigationPageController old)
            {
                old.PushRequested -= OnPushRequested;
                old.PopRequested -= OnPopRequested;
            }
            if (e.NewElement is INavigationPageController page)
            {
                page.PushRequested += OnPushRequested;
                page.PopRequested += OnPopRequested;
            }
        }

        void OnPushRequested(object sender, Xamarin.Forms.Internals.NavigationRequestedEventArgs e) => e.Task = OnPushAsync(e.Page, e.Animated);

        void OnPopRequested(object sender, Xamarin.Forms.Internals.NavigationRequestedEventArgs e) => e.Task = OnPopViewAsync(e.Page, e.Animated);

        protected virtual Task<bool> OnPushAsync(Page view, bool animated) => Transition("entra", view, animated);

        protected virtual Task<bool> OnPopViewAsync(Page page, bool animated) => Transition("sale", page, animated);

        /// <summary>Nothing is drawn; the screen log tells how the page came or went.</summary>
        static Task<bool> Transition(string way, Page page, bool animated)
        {
            Phone.Screen.Log("[transición] " + way + " " + page.GetType().Name + (animated ? ", animada" : ", sin animación"));
            // Completes at once with true and shows no page. Xamarin.Forms' renderer switches the
            // page's fragment in or out.
            return Task.FromResult(true);
        }
    }
}
