using System;
using System.Linq;
using Acr.UserDialogs;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages
{
    /// <summary>The StudentPage tab with the conversation with the current pupil's family.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MessagingPage : ContentPage
    {
        public MessagingPage()
        {
            InitializeComponent();
            inputBox.MaxLength = AppData.MAX_MESSAGE_LENGHT;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (BindingContext == null)
            {
                BindingContext = MessagingViewModel.Instance;
            }
            MessagingViewModel.Instance.LoadData();
            MessagingViewModel.Instance.MarkMessagesAsReaded();
            lstLiew.ScrollTo(MessagingViewModel.Instance.Messages.LastOrDefault(), ScrollToPosition.End, false);
        }

        async void OnSendClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(inputBox.Text)) return;
            if (await MessagingViewModel.Instance.SendMessage(inputBox.Text.Trim(), null))
            {
                inputBox.Text = "";
            }
        }

        /// <summary>A quick reply goes to the box, where the teacher may complete it.</summary>
        void OnFastMessagesClicked(object sender, EventArgs e)
        {
            var config = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Respuestas rápidas");
            foreach (var text in AppData.FAST_MESSAGES_SINGLE)
            {
                config.Add(text, () => inputBox.Text = text);
            }
            UserDialogs.Instance.ActionSheet(config);
        }

        /// <summary>What can go with the message: a message copied from another pupil's conversation.</summary>
        void OnAttachClicked(object sender, EventArgs e)
        {
            var config = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Adjuntar");
            if (App.SharedFileType == SharedFileTypeEnum.Copied && App.CopiedMessage != null)
            {
                config.Add("Mensaje copiado", async () => await MessagingViewModel.Instance.SendMessage(App.CopiedMessage.Text, App.CopiedMessage));
            }
            UserDialogs.Instance.ActionSheet(config);
        }
    }
}
