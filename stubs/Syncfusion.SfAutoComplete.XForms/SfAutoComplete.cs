// Stand-in for Syncfusion.SfAutoComplete.XForms' SfAutoComplete: a text entry (its Text binds both
// ways, and the person types into it as into any entry) holding the suggestions the page gives it;
// the suggestion drop-down is not shown.
using System.Collections;
using Syncfusion.Licensing;
using Xamarin.Forms;

namespace Syncfusion.SfAutoComplete.XForms
{
    public enum SuggestionMode
    {
        Contains
    }

    public class SfAutoComplete : Entry
    {
        public SfAutoComplete()
        {
            SyncfusionLicenseProvider.ControlCreated();
        }

        public IEnumerable DataSource { get; set; }

        public bool ShowSuggestionsOnFocus { get; set; }

        public SuggestionMode SuggestionMode { get; set; }
    }
}
