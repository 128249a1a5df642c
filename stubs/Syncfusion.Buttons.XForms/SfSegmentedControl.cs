// Stand-in for Syncfusion.XForms.Buttons' SfSegmentedControl: one button per item of ItemsSource;
// tapping a segment selects it. SelectedIndex binds both ways, so the view model follows the
// person's choice and the selected segment follows the view model.
using System.Collections;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfSegmentedControl : ContentView
    {
        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(SfSegmentedControl), -1,
                BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfSegmentedControl)b).ShowSelection());

        readonly StackLayout segments = new StackLayout { Orientation = StackOrientation.Horizontal };
        IEnumerable itemsSource;

        public SfSegmentedControl()
        {
            SyncfusionLicenseProvider.ControlCreated();
            Content = segments;
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// ItemsSource is a plain property here, not bindable as in Syncfusion's control, so only
        /// direct assignment rebuilds the buttons.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                segments.Children.Clear();
                if (value == null)
                {
                    return;
                }
                foreach (var item in value)
                {
                    var segment = new Button { Text = item?.ToString() };
                    int index = segments.Children.Count;
                    segment.Clicked += (s, e) => SelectedIndex = index;
                    segments.Children.Add(segment);
                }
                ShowSelection();
            }
        }

        /// <summary>
        /// These settings are plain properties. Only Color, FontColor, SelectionTextColor and the
        /// indicator's Color reach the buttons, and only when ShowSelection next runs, whereas
        /// Syncfusion's control applies sizes, corners, borders and fonts to its segments.
        /// </summary>
        public SelectionIndicatorSettings SelectionIndicatorSettings { get; set; }

        public double SegmentWidth { get; set; }

        public double SegmentHeight { get; set; }

        public double SegmentPadding { get; set; }

        public double SegmentCornerRadius { get; set; }

        public Color SegmentBackgroundColor { get; set; }

        public Color SegmentBorderColor { get; set; }

        public int VisibleSegmentsCount { get; set; }

        public Color SelectionTextColor { get; set; }

        public double FontSize { get; set; }

        public string FontFamily { get; set; }

        public Color FontColor { get; set; }

        public Color Color { get; set; }

        public Color BorderColor { get; set; }

        /// <summary>Colours the selected segment with the indicator's colour, the others plainly.</summary>
        void ShowSelection()
        {
            for (int i = 0; i < segments.Children.Count; i++)
            {
                var segment = (Button)segments.Children[i];
                bool selected = i == SelectedIndex;
                segment.BackgroundColor = selected && SelectionIndicatorSettings != null ? SelectionIndicatorSettings.Color : Color;
                segment.TextColor = selected ? SelectionTextColor : FontColor;
            }
        }
    }

    public class SelectionIndicatorSettings
    {
        public Color Color { get; set; }

        public double CornerRadius { get; set; }
    }
}
