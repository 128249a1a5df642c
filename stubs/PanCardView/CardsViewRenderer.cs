// Stand-in for PanCardView's Android part (namespace PanCardView.Droid): MainActivity imports the
// namespace and calls nothing from it. The real part is known for its renderer, whose static
// Preserve() keeps it from being linked away; the renderer's work is not needed here.
namespace PanCardView.Droid
{
    public static class CardsViewRenderer
    {
        public static void Preserve()
        {
        }
    }
}
