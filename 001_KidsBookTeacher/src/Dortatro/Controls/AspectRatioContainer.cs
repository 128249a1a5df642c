using Xamarin.Forms;

namespace Dortatro.Controls
{
    /// <summary>Holds its content at a height of AspectRatio times its width.</summary>
    public class AspectRatioContainer : ContentView
    {
        public double AspectRatio { get; set; }

        protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(new Size(widthConstraint, widthConstraint * AspectRatio));
        }
    }
}
