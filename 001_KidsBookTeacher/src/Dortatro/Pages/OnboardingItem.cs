/*
 * One immutable onboarding card, holding the image source, title and text.
 */
namespace Dortatro.Pages
{
    /// <summary>One card of the onboarding carousel.</summary>
    public class OnboardingItem
    {
        public OnboardingItem(string source, string title, string description)
        {
            Source = source;
            Title = title;
            Description = description;
        }

        public string Source { get; }
        public string Title { get; }
        public string Description { get; }
        /// <summary>
        /// This is the only settable member; the other three are fixed by the constructor.
        /// </summary>
        public bool LastPage { get; set; }
    }
}
