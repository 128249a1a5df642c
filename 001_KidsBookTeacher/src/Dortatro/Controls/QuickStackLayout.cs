/*
 * StackLayout that skips invalidating its layout when children are added or removed or report a
 * changed measure, so these changes alone trigger no relayout.
 */
using Xamarin.Forms;

namespace Dortatro.Controls
{
    public class QuickStackLayout : StackLayout
    {
        protected override bool ShouldInvalidateOnChildAdded(View child) => false;
        protected override bool ShouldInvalidateOnChildRemoved(View child) => false;
        protected override void OnChildMeasureInvalidated()
        {
        }
    }
}
