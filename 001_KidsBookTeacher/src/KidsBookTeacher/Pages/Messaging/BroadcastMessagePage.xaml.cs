/*
 * A page for sending one message to several families: Init takes the recipients from
 * GroupViewModel, and the send builds a BroadcastGroup message for those pupil IDs, downloads the
 * copies back, then leaves multi-select mode.
 */
using System;
using System.Linq;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace KidsBookTeacher.Pages.Messaging
{
    /// <summary>One message to several families: the pupils selected in the list, or the whole group.</summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BroadcastMessagePage : ContentPage
    {
        /// <summary>
        /// Pupil IDs fixed when Init runs; later changes to the list selection do not change them,
        /// and Init must run before a send.
        /// </summary>
        int[] _students;

        public BroadcastMessagePage()
        {
            InitializeComponent();
            inputBox.MaxLength = AppData.MAX_MESSAGE_LENGHT;
        }

        /// <summary>Takes the recipients from the pupil list as it is now.</summary>
        public void Init()
        {
            var list = GroupViewModel.Instance;
            // In multi-select mode only the ticked pupils receive the message; otherwise every
            // pupil in the group does.
            var students = list.IsMultiSelect ? list.SelectedStudents : list.getStudentsInGroup();
            _students = students.Select(x => x.ID).ToArray();
            // For example, with three ticked pupils the label reads "Para los 3 alumnos
            // seleccionados".
            Recipients.Text = list.IsMultiSelect ? "Para los " + students.Count + " alumnos seleccionados" : "Para todo el aula " + MasterViewModel.Instance.CurrentGroupName;
            inputBox.Text = "";
        }

        void OnFastMessagesClicked(object sender, EventArgs e)
        {
            MessagingPage.ShowFastMessages(AppData.FAST_MESSAGES_BROADCAST, inputBox);
        }

        async void OnSendClicked(object sender, EventArgs e)
        {
            // An empty or whitespace-only text sends nothing and the page stays open.
            if (string.IsNullOrWhiteSpace(inputBox.Text)) return;
            var message = new Message
            {
                SchoolID = App.CurrentTeacher.SchoolID,
                StudentList = _students,
                TeacherID = App.CurrentTeacher.ID,
                SenderName = App.CurrentTeacher.Name,
                Sender = AppData.SENDER_TYPE,
                MessageType = MessageTypeEnum.BroadcastGroup,
                Timestamp = DateTime.Now,
                Text = inputBox.Text.Trim()
            };
            // Any result above -1 counts as sent; on failure the page stays open with the text
            // kept.
            if (await MessagingViewModel.Send(message) > -1)
            {
                // The server wrote one message per pupil: they come back like any new message.
                await MessagingViewModel.DownloadNewMessages(null);
                // Turning multi-select off before going back leaves the pupil list in normal mode.
                GroupViewModel.Instance.IsMultiSelect = false;
                await Navigation.PopAsync(false);
            }
        }
    }
}
