/*
 * Six-step bindable integer picker: images 0 to 5 are spread across the width, and only the one
 * equal to Rating is shown at full opacity. A tap sets Rating to the tapped index through a shared
 * command, and the change callback calls UpdateRatings to dim the others. Rating binds TwoWay by
 * default.
 */
using System.Collections.Generic;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace Dortatro.Controls
{
    class PieRatingView : ContentView
    {
        /// <summary>
        /// Kept in index order so _stars[i] corresponds to rating i.
        /// </summary>
        private List<Image> _stars;

        public static readonly BindableProperty RatingProperty = BindableProperty.Create(
         propertyName: "Rating",
         returnType: typeof(int),
         defaultValue: 0,
         declaringType: typeof(PieRatingView),
         defaultBindingMode: BindingMode.TwoWay,
         propertyChanged: OnRatingChanged);

        private static void OnRatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((PieRatingView)bindable).UpdateRatings();
        }

        public int Rating
        {
            get { return (int)GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }

        public PieRatingView()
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

            // Positions step by 0.2, so image 0 sits at the left edge and image 5 lands at x =
            // 1.0, flush right.
            double percent = 1.0/5.0;
            for (int i = 0; i <= 5; i++)
            {
                // Only image 0 begins bright, since the default Rating of 0 fires no change
                // callback.
                var star = new Image
                {
                    Source = $"ic_pie_{i}.png",
                    Opacity = i == 0 ? 1.0 : 0.25,
                    IsOpaque = true,
                    HeightRequest = 26,
                    WidthRequest = 26
                };
                AbsoluteLayout.SetLayoutFlags(star, AbsoluteLayoutFlags.XProportional | AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(star, new Rectangle(percent * i, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                // Each recognizer passes its own index i as the command parameter.
                star.GestureRecognizers.Add(new TapGestureRecognizer { Command = command, CommandParameter = i });
                _stars.Add(star);
                container.Children.Add(star);
            }

            Content = container;
        }

        private void UpdateRatings()
        {
            int r = Rating;
            // Values above 5 clamp to 5, so a Rating of 8 highlights image 5; negative values
            // match no image and leave all six dimmed.
            if (Rating > 5)
            {
                r = 5;
            }

            for (int i = 0; i <= 5; i++)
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
