// Stand-in for PanCardView's IndicatorsControl: a row of dots (frames), one per item of the carousel
// it is placed in, styled as selected or unselected after the carousel's SelectedIndex.
using System.ComponentModel;
using Xamarin.Forms;

namespace PanCardView.Controls
{
    public class IndicatorsControl : StackLayout
    {
        CarouselView carousel;
        Style selectedIndicatorStyle;
        Style unselectedIndicatorStyle;

        public IndicatorsControl()
        {
            Orientation = StackOrientation.Horizontal;
            HorizontalOptions = LayoutOptions.Center;
            AbsoluteLayout.SetLayoutBounds(this, new Rectangle(0.5, 1, AbsoluteLayout.AutoSize, AbsoluteLayout.AutoSize));
            AbsoluteLayout.SetLayoutFlags(this, AbsoluteLayoutFlags.PositionProportional);
        }

        /// <summary>
        /// In this stub these two styles are plain properties, unlike PanCardView, where they are
        /// bindable properties. So they can't take a binding or be set from a Style setter, and
        /// each assignment rebuilds every dot at once.
        /// </summary>
        public Style SelectedIndicatorStyle
        {
            get => selectedIndicatorStyle;
            set
            {
                selectedIndicatorStyle = value;
                Update();
            }
        }

        public Style UnselectedIndicatorStyle
        {
            get => unselectedIndicatorStyle;
            set
            {
                unselectedIndicatorStyle = value;
                Update();
            }
        }

        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (carousel != null)
            {
                carousel.PropertyChanged -= OnCarouselChanged;
            }
            carousel = Parent as CarouselView;
            if (carousel != null)
            {
                carousel.PropertyChanged += OnCarouselChanged;
            }
            Update();
        }

        void OnCarouselChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CarouselView.ItemsSource) || e.PropertyName == nameof(CarouselView.SelectedIndex))
            {
                Update();
            }
        }

        void Update()
        {
            Children.Clear();
            if (carousel == null)
            {
                return;
            }
            int count = carousel.ItemCount;
            for (int i = 0; i < count; i++)
            {
                Children.Add(new Frame
                {
                    WidthRequest = 10,
                    HeightRequest = 10,
                    CornerRadius = 5,
                    Padding = 0,
                    HasShadow = false,
                    Style = i == carousel.SelectedIndex ? SelectedIndicatorStyle : UnselectedIndicatorStyle,
                });
            }
        }
    }
}
