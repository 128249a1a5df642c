/*
 * A list cell for a sent message: it shows the delete action only when MessagingViewModel allows
 * deleting that message, and after a delete it reloads the conversation.
 */
using System;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TextSentViewCell : ViewCell
    {
        public TextSentViewCell()
        {
            InitializeComponent();
        }

        protected override void OnBindingContextChanged()
        {
            // Cells are recycled: the delete action is offered only on the messages the teacher may delete.
            if (BindingContext is Message message)
            {
                // The action is added back when a recycled cell shows a deletable message, and the
                // Contains check avoids adding it twice.
                if (!MessagingViewModel.CanDelete(message)) ContextActions.Remove(DeleteAction);
                else if (!ContextActions.Contains(DeleteAction)) ContextActions.Add(DeleteAction);
            }
            // The base call runs after the actions are adjusted.
            base.OnBindingContextChanged();
        }

        async void OnDelete(object sender, EventArgs e)
        {
            // The list is reloaded after the delete completes, so the cell disappears.
            await MessagingViewModel.Instance.DeleteMessage((Message)BindingContext);
            MessagingViewModel.Instance.LoadData();
        }
    }
}
