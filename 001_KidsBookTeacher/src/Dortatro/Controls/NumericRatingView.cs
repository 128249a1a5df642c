/*
 * Bindable integer picker that shows five tappable images, numbered 0 to 4, spread across its
 * width, with only the image matching Rating at full opacity. Tapping image i sends i through a
 * shared command into Rating. The property-changed callback then calls UpdateRatings to dim the
 * rest. Rating binds TwoWay by default, so taps reach a bound source.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dortatro.Controls
{
    class NumericRatingView : ContentView
    {
        /// <summary>
        /// Images are kept in index order, so _stars[i] is the one for rating i; UpdateRatings
        /// relies on this.
        /// </summary>
        private List<Image> _stars;

        public static readonly BindableProperty RatingProperty = BindableProperty.Create(
         propertyName: "Rating",
         returnType: typeof(int),
         defaultValue: 0,
         declaringType: typeof(NumericRatingView),
         defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: OnRatingChanged);

        private static void OnRatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NumericRatingView)bindable).UpdateRatings();
        }

        public int Rating
        {
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public NumericRatingView()
        {
            _stars = new List<Image>();
            var container = new AbsoluteLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center
            };
            CompressedLayout.SetIsHeadless(container, true);

            var command = new Command<int>((value) => 
            {
                Rating = value;
            });

            for (int i=0; i<=4; i++)
            {
                // Image 0 starts fully opaque because the default Rating of 0 raises no change
                // callback.
                var star = new Image
                {
                    Source = $"ic_numeric_{i}.png",
                    Opacity = i == 0 ? 1.0 : 0.25,
                    IsOpaque = true,
                    HeightRequest = 26,
                    WidthRequest = 26
                };
                AbsoluteLayout.SetLayoutFlags(star, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.PositionProportional);
                // X-proportional positions 0, 0.25, 0.5, 0.75 and 1.0 put image 0 at the left edge
                // and image 4 flush right.
                AbsoluteLayout.SetLayoutBounds(star, new Rectangle(0.25 * i, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                star.GestureRecognizers.Add(new TapGestureRecognizer { Command = command, CommandParameter = i });
                _stars.Add(star);
                container.Children.Add(star);
            }

            Content = container;
        }

        private void UpdateRatings()
        {
            int r = Rating;
            // Values above 4 clamp to 4, so a Rating of 7 highlights image 4; negative values
            // match no index and leave all images dimmed.
            if (Rating > 4)
            {
                r = 4;
            }

            for (int i = 0; i <= 4; i++)
            {
                if (r == i)
                {
                    _stars[i].Opacity = 1.0;
                }
                else
                {
                    _stars[i].Opacity = 0.25;
                }
            }
        }
    }
}
