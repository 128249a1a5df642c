/*
 * Makes the view the effect is attached to focusable in touch mode and gives it focus, so the
 * container takes focus before its children; detaching leaves these settings as they are.
 */
using Android.Content;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ResolutionGroupName("Dortatro")]
[assembly: ExportEffect(typeof(Dortatro.Droid.FocusableEffect), "FocusableEffect")]
namespace Dortatro.Droid
{
	internal class FocusableEffect : PlatformEffect
	{
		protected override void OnAttached()
		{
			Container.ClearFocus();
			Container.FocusableInTouchMode = true;
			Container.RequestFocus();
			var container = Container;
			if (container != null)
				container.DescendantFocusability = DescendantFocusability.BeforeDescendants;
		}

		protected override void OnDetached()
		{
		}
	}
}
