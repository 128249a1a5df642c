/*
 * Replaces the renderer for every NavigationPage so pushes and pops always pass false for
 * animation, whatever the caller asked; page changes therefore happen without a transition, while
 * the base renderer does the rest unchanged.
 */
using System.Threading.Tasks;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android.AppCompat;


[assembly: ExportRenderer(typeof(NavigationPage), typeof(Dortatro.Droid.Renderers.NoAnimationNavigationPageRenderer))]

namespace Dortatro.Droid.Renderers
{
    public class NoAnimationNavigationPageRenderer : NavigationPageRenderer
    {

        public NoAnimationNavigationPageRenderer(Context context) : base(context) { }

        protected override Task<bool> OnPopViewAsync(Page page, bool animated)
        {
            return base.OnPopViewAsync(page, false);
        }

        protected override Task<bool> OnPushAsync(Page view, bool animated)
        {
            return base.OnPushAsync(view, false);
        }
    }
}
