/*
 * Builds the row template for a list of rated items. Each row is a ViewCell whose AbsoluteLayout
 * puts a truncated name label on the left and a pie rating view on the right, bound to the item's
 * Name and Value. The DataTemplate calls CreateRatingCell for each cell, so rows never share
 * controls.
 */
using Dortatro.Controls;
using Xamarin.Forms;

namespace KidsBookTeacher.Pages
{
    public partial class ReportWizardPage : TabbedPage
    {
        private static DataTemplate CreateRatingItemTemplate()
        {
            return new DataTemplate(CreateRatingCell);
        }

        private static object CreateRatingCell()
        {
            var nameLabel = new Label
            {
                TextColor = Color.Black,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            nameLabel.SetBinding(Label.TextProperty, "Name");
            // Left-aligned (X 0) and centred vertically (Y 0.5), taking 36% of the width; height
            // -1 sizes to the text.
            AbsoluteLayout.SetLayoutBounds(nameLabel, new Rectangle(0, 0.5, 0.36, -1));
            AbsoluteLayout.SetLayoutFlags(nameLabel, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);

            var ratingView = new PieRatingView
            {
                HeightRequest = 35
            };
            ratingView.SetBinding(PieRatingView.RatingProperty, "Value");
            // X 1 pins the view to the right edge; at 62% width it leaves a 2% gap after the
            // label's 36%.
            AbsoluteLayout.SetLayoutBounds(ratingView, new Rectangle(1, 0.5, 0.62, -1));
            AbsoluteLayout.SetLayoutFlags(ratingView, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);

            var layout = new AbsoluteLayout
            {
                Padding = new Thickness(10, 8, 10, 8),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            layout.Children.Add(nameLabel);
            layout.Children.Add(ratingView);

            return new ViewCell
            {
                View = layout
            };
        }
    }
}
