/*
 * Describes one chart cell: grid position, label, color, value and separator flag.
 */
using Xamarin.Forms;

namespace Dortatro.Pages
{
    public class ChartData
    {
        public ChartData()
        {
            // Spans default to one, so an unset cell covers a single grid cell.
            RowSpan = 1;
            ColumnSpan = 1;
        }
        public int Row { get; set; }
        public int Column { get; set; }
        public string Label { get; set; }
        public Color Color { get; set; }
        public int Value { get; set; }
        public bool IsSeparator { get; set; }
        public int RowSpan { get; set; }
        public int ColumnSpan { get; set; }
    }
}
