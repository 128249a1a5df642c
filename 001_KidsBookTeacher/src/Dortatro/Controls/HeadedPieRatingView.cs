/*
 * A horizontal rating row with a head image on the left and five tappable pie images after it;
 * only the pie whose index equals Rating is shown at full opacity and the others are faded.
 * Tapping a pie writes its index into Rating, and the property's change callback then calls
 * UpdateRatings to restyle the five images. HeadImg works the same way and pushes each new value
 * straight into the head image's Source.
 */
using Xamarin.Forms;
using System.Collections.Generic;
using Xamarin.Forms.Xaml;

namespace Dortatro.Controls
{
	class HeadedPieRatingView : ContentView
    {
        public static BindableProperty HeadImgProperty =
            BindableProperty.Create("HeadImg", typeof(string), typeof(HeadedPieRatingView),
                                    "0", BindingMode.OneWay,
                                    propertyChanged: (bindable, oldVal, newVal) =>
                                    {
                                        ((HeadedPieRatingView)bindable)._headimg.Source = (string)newVal;
                                    });

        /// <summary>
        /// The default binding is TwoWay, so a Rating set by a tap also flows back to whatever it
        /// is bound to.
        /// </summary>
        public static readonly BindableProperty RatingProperty = BindableProperty.Create(
            "Rating",
            typeof(int),
            typeof(HeadedPieRatingView),
            defaultValue: 0,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: OnRatingChanged);

        private Image _headimg;
        /// <summary>
        /// Holds the five pie images in index order, so each list position equals the rating it
        /// stands for, and UpdateRatings indexes it directly.
        /// </summary>
        private List<Image> _stars;

        static void OnRatingChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((HeadedPieRatingView)bindable).UpdateRatings();
        }

        public int Rating
        {
            get
            {
                object value = GetValue(RatingProperty);

                // If GetValue returns null, the getter falls back to 0 instead of failing the
                // unboxing cast.
                if (value == null)
                {
                    return 0;
                }

                return (int)value;
            }
            set { SetValue(RatingProperty, value); }
        }

        public string HeadImg
        {
            get { return (string)GetValue(HeadImgProperty); }
            set { SetValue(HeadImgProperty, value); }
        }

        public HeadedPieRatingView()
        {
            _stars = new List<Image>();

            var outer_layout = new AbsoluteLayout()
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand

            };
            // Marked headless so the layout is not given its own native view and only arranges its
            // children.
            CompressedLayout.SetIsHeadless(outer_layout, true);

            // Receives the tapped pie's index through CommandParameter and assigns it to Rating,
            // which triggers OnRatingChanged.
            var tapCommand = new Command<int>(value =>
            {                 
                Rating = value;                
            });

            _headimg = new Image
            {
                Source = "",
                Opacity = 1,
                IsOpaque = true,
                HeightRequest = 26,
                WidthRequest = 26,
            };
            AbsoluteLayout.SetLayoutFlags(_headimg, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(_headimg, new Rectangle(0, 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));

            outer_layout.Children.Add(_headimg);
            // Pies sit at proportional X positions 0.2 * (ix + 1), giving 0.2, 0.4, 0.6, 0.8 and
            // 1.0; the head image takes position 0.
            double proportion = 0.2;
            for (int ix = 0; ix <= 4; ix++)
            {
                var star = new Image
                {
                    Source = "ic_pie_" + ix + ".png",
                    Opacity = ix == 0 ? 1 : 0.25,
                    IsOpaque = true,
                    HeightRequest = 26,
                    WidthRequest = 26

                };
                AbsoluteLayout.SetLayoutFlags(star, AbsoluteLayoutFlags.PositionProportional);
                AbsoluteLayout.SetLayoutBounds(star, new Rectangle(proportion * (1 + ix), 0, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
                star.GestureRecognizers.Add(new TapGestureRecognizer { Command = tapCommand, CommandParameter = ix });
                _stars.Add(star);

                outer_layout.Children.Add(star);
            }
            Content = outer_layout;
        }

        void UpdateRatings()
        {
            int rating = Rating;

            // Values above 4 are clamped, so a Rating of 7 highlights pie 4. A negative value
            // matches no index, so all five pies stay faded.
            if (Rating > 4)
            {
                rating = 4;
            }

            for (int ix = 0; ix <= 4; ix++)
            {
                if (rating == ix)
                {
                    _stars[ix].Opacity = 1;
                }
                else
                {
                    _stars[ix].Opacity = 0.25;

                }

            }
        }
    }
}
