/*
 * Builds the rating-list row templates for the report wizard page in code. Each row is an
 * AbsoluteLayout with a bound name label on the left and a pie rating on the right. Shared
 * placement helpers keep labels and ratings aligned across templates.
 */
using Dortatro.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
	public partial class ReportWizardPage : TabbedPage
	{
		private DataTemplate CreateMealRatingTemplate()
		{
			return new DataTemplate(() =>
			{
				// The first row shows only when ValueEnabled is true. The second row always shows,
				// and its label uses the negating converter, so the name appears exactly once
				// either way.
				var firstRow = CreateRatingRow(new Thickness(10, 8, 10, 4));
				firstRow.SetBinding(VisualElement.IsVisibleProperty, "ValueEnabled");
				firstRow.Children.Add(CreateNameLabel());
				firstRow.Children.Add(CreateHeadedRating("Value", "ic_milk.png"));

				var secondRow = CreateRatingRow(new Thickness(10, 0, 10, 8));
				var secondLabel = CreateNameLabel();
				secondLabel.SetBinding(VisualElement.IsVisibleProperty, "ValueEnabled", converter: FindConverter("not"));
				secondRow.Children.Add(secondLabel);
				secondRow.Children.Add(CreateHeadedRating("Value2", "ic_baguette.png"));

				var stack = new StackLayout { Spacing = 0 };
				stack.Children.Add(firstRow);
				stack.Children.Add(secondRow);
				return new ViewCell { View = stack };
			});
		}

		/// <summary>
		/// The caller chooses the binding mode, so the same layout serves both read-only and
		/// editable lists.
		/// </summary>
		private DataTemplate CreatePieRatingTemplate(BindingMode mode)
		{
			return new DataTemplate(() =>
			{
				var row = CreateRatingRow(new Thickness(10, 8, 10, 8));
				row.Children.Add(CreateNameLabel());

				var rating = new PieRatingView { HeightRequest = 35 };
				rating.SetBinding(PieRatingView.RatingProperty, "Value", mode);
				PlaceRating(rating);
				row.Children.Add(rating);

				return new ViewCell { View = row };
			});
		}

		private static AbsoluteLayout CreateRatingRow(Thickness padding)
		{
			return new AbsoluteLayout
			{
				Padding = padding,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
		}

		private static Label CreateNameLabel()
		{
			var label = new Label
			{
				TextColor = Color.Black,
				LineBreakMode = LineBreakMode.TailTruncation
			};
			label.SetBinding(Label.TextProperty, "Name");
			// X 0 and Y 0.5 keep the label at the left and vertically centred. Its width is 36% of
			// the row, and height -1 lets it size itself.
			AbsoluteLayout.SetLayoutBounds(label, new Rectangle(0, 0.5, 0.36, -1));
			AbsoluteLayout.SetLayoutFlags(label, AbsoluteLayoutFlags.PositionProportional | AbsoluteLayoutFlags.WidthProportional);
			return label;
		}

		private static HeadedPieRatingView CreateHeadedRating(string path, string headImage)
		{
			var rating = new HeadedPieRatingView { HeightRequest = 35 };
			rating.SetBinding(HeadedPieRatingView.RatingProperty, path, BindingMode.TwoWay);
			rating.SetValue(HeadedPieRatingView.HeadImgProperty, headImage);
			PlaceRating(rating);
			return rating;
		}

		private static void PlaceRating(View rating)
		{
			// X 1 pins the rating to the right edge at 62% of the row width, which leaves a 2% gap
			// after the 36% label.
			AbsoluteLayout.SetLayoutBounds(rating, new Rectangle(1, 0.5, 0.62, -1));
			AbsoluteLayout.SetLayoutFlags(rating, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.WidthProportional);
		}

		private IValueConverter FindConverter(string key)
		{
			// Page resources are checked before application resources. A missing key or a value
			// that is not a converter yields null.
			if (Resources != null && Resources.TryGetValue(key, out var value))
				return value as IValueConverter;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value as IValueConverter;
			return null;
		}
	}
}
