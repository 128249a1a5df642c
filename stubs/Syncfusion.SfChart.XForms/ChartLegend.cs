// Stand-in for Syncfusion.SfChart.XForms' legend and colour model: they hold the values the XAML
// gives them (nothing is drawn).
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.SfChart.XForms
{
    public enum LegendPlacement
    {
        Bottom
    }

    public class ChartLegend
    {
        public LegendPlacement DockPosition { get; set; }
    }

    public enum ChartColorPalette
    {
        Custom
    }

    public class ChartColorCollection : ObservableCollection<Color>
    {
    }

    public class ChartColorModel
    {
        public ChartColorPalette Palette { get; set; }

        public ChartColorCollection CustomBrushes { get; set; }
    }
}
