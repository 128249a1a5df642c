/*
 * A Button that adds a bindable ButtonColor property, which the platform renderer uses to draw the
 * round button.
 */
using Xamarin.Forms;

namespace Dortatro.Controls
{
    /// <summary>A round action button drawn by the platform (FloatingActionButtonRenderer).</summary>
    public class FloatingActionButton : Button
    {
        /// <summary>
        /// When nothing sets or binds ButtonColor, it defaults to Color.Accent.
        /// </summary>
        public static readonly BindableProperty ButtonColorProperty = BindableProperty.Create(nameof(ButtonColor), typeof(Color), typeof(FloatingActionButton), Color.Accent);

        public Color ButtonColor
        {
            get { return (Color)GetValue(ButtonColorProperty); }
            set { SetValue(ButtonColorProperty, value); }
        }
    }
}
