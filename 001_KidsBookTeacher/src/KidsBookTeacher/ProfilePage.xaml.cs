/*
 * Runs the profile screen for the student held in MasterViewModel.Instance.CurrentStudent. From it
 * the teacher can attach a photo taken with the camera or picked from the gallery, call either
 * parent, fetch the kid code and PIN, open statistics, switch between the notes and contacts
 * panels, and save notes. A photo goes through a permission check, is resized to a temporary JPEG
 * and is handed to PhotoCropPage. Saving notes goes to the web API first, and the local student
 * and database are updated only if the server accepts. The _folder field and IsBusy together
 * decide whether the save command can run, so both are followed by ChangeCanExecute.
 */
using Acr.UserDialogs;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.Pages.Profile;
using KidsBookTeacher.ViewModels;
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Plugin.Media;
using Plugin.Permissions.Abstractions;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using KidsBook.WebAPI;
using Dortatro.Pages;
using Dortatro.Dtos;
using Dortatro.Utils;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProfilePage : ContentPage
    {
        /// <summary>
        /// Set by every constructor call, so it points at the most recently built page.
        /// </summary>
        public static ProfilePage Instance = null;

        /// <summary>
        /// Index of the visible panel: 0 is notes and 1 is contacts. It starts at 0 to match the
        /// notes panel, and the save command is only enabled while it is 0.
        /// </summary>
        int _folder = 0;
        /// <summary>
        /// Created lazily by the SaveNotesCommand getter.
        /// </summary>
        Command saveNotesCommand;

        public ProfilePage()
        {
            InitializeComponent();
            Instance = this;

            // Reading the property here creates the command, so ShowFolder and SaveNotes_Clicked
            // can call ChangeCanExecute on a non-null field.
            SaveNotes.Command = SaveNotesCommand;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The view model is assigned only when no context was set, so a context given by XAML
            // or by a caller is kept.
            if (BindingContext == null)
            {
                BindingContext = MasterViewModel.Instance;
            }
        }

        void OnAttachClicked(object sender, EventArgs e)
        {
            // Each option calls OnAttachedClicked, with true for the camera and false for the
            // gallery.
            ActionSheetConfig config = new ActionSheetConfig().SetDestructive("Cancelar")
                                 .SetTitle("Asignar fotografía");
            config.Add("Sacar Fotografía", () => { OnAttachedClicked(true); });
            config.Add("Seleccionar Fotografía", () => { OnAttachedClicked(false); });
            UserDialogs.Instance.ActionSheet(config);
        }

        async void OnAttachedClicked(bool takePhoto)
        {
            // The lock makes the check and the set one step, so a second tap while a pick is open
            // returns at once. That return comes before the try, so only the call that set the
            // flag clears it in finally.
            lock (pickingPhotoLock)
            {
                if (ProfilePage.isPickingPhoto) return;
                ProfilePage.isPickingPhoto = true;
            }

            try
            {
                // With no connection the method ends without a message.
                if (WebAPI.CheckConnection())
                {
                    // reload wont display without await here
                    await System.Threading.Tasks.Task.Yield();

                    MediaFile file = null;
                    if (takePhoto == true)
                    {
                        // If the camera permission is not granted, file stays null and nothing
                        // further happens.
                        if (await Dortatro.Utils.PermissionChecker.HasPermission(Permission.Camera))
                        {
                            // no need to check if camera is enabled, the Camera property in cross media will do it
                            StoreCameraMediaOptions options = new StoreCameraMediaOptions();
                            options.SaveToAlbum = false;
                            options.DefaultCamera = CameraDevice.Rear;
                            options.RotateImage = false;

                            await Task.Yield();
                            file = await CrossMedia.Current.TakePhotoAsync(options);
                        }

                    }
                    else
                    {
                        PickMediaOptions options = new PickMediaOptions();
                        options.RotateImage = true;
                        options.SaveMetaData = false;
                        await Task.Yield();
                        file = await CrossMedia.Current.PickPhotoAsync(options);
                    }

                    // A cancelled pick gives null, and an empty path is skipped as well.
                    if (file != null && file.Path.Length>0)
                    {
                        string tempPath = Dortatro.Media.Media.GetNewFilename(".jpg", Dortatro.Media.FolderTypeEnum.TEMP);
                        App.imagetool.ResizeImage(file.Path, tempPath, 1024, 1024, 80, false);
                        // The crop page gets the resized copy in the temp folder, not the original
                        // picked file.
                        PhotoCropPage pc = new PhotoCropPage(tempPath);
                        // reload wont display without await here
                        await Task.Yield();
                        await Navigation.PushAsyncSingle(pc,false);
                    }
                }
            }
            finally
            {
                ProfilePage.isPickingPhoto = false;
            }
        }

        /// <summary>
        /// Any exception from dialing, for example a missing number, is caught and ignored.
        /// </summary>
        void Parent1_Tapped(object sender, EventArgs e)
        {
            try
            {
                PhoneDialer.Open(MasterViewModel.Instance.CurrentStudent.ParentPhone);
            } catch (Exception ex)
            {

            }
        }

        void Parent2_Tapped(object sender, EventArgs e)
        {
            try
            {
                PhoneDialer.Open(MasterViewModel.Instance.CurrentStudent.ParentPhone2);
            }
            catch (Exception ex)
            {

            }
        }

        async void OnBarCodeClicked(object sender, EventArgs e)
        {
            // The loading dialog is disposed when the using block ends, whether the call
            // succeeded, failed or was skipped offline.
            using (IProgressDialog dlg = UserDialogs.Instance.Loading("Recibiendo"))
            {
                if (WebAPI.CheckConnection())
                {
                    try
                    {
                        using (WebAPI api = new WebAPI())
                        {
                            Tuple<string, string> kid_pin = await api.getAPI.GetKidCode(MasterViewModel.Instance.CurrentStudent.ID);
                            // A null result shows nothing.
                            if (kid_pin != null)
                            {
                                
                                KidCodePage kidcodepage = new KidCodePage();
                                kidcodepage.Name = MasterViewModel.Instance.CurrentStudent.Name;
                                kidcodepage.KidCode = kid_pin.Item1;
                                kidcodepage.PIN = kid_pin.Item2;
                                // The page is bound to itself, so its own Name, KidCode and PIN
                                // properties feed its bindings.
                                kidcodepage.BindingContext = kidcodepage;
                                // reload wont display without await here
                                await Task.Yield();
                                await Navigation.PushAsync(kidcodepage, false);
                            }
                        }
                    }
                    catch (Exception x)
                    {
                        // The loading dialog is hidden before the alert so the error is not
                        // covered by it.
                        dlg.Hide();
                        UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(x), "", "OK");

                    }
                }
                
            }
        }

        void OnShowNotes_Clicked(object sender, EventArgs e)
        {
            ShowFolder(0);
        }

        void OnShowContacts_Clicked(object sender, EventArgs e)
        {
            ShowFolder(1);
        }

        async void OnShowCharts_Clicked(object sender, EventArgs e)
        {
            using (IProgressDialog dlg = UserDialogs.Instance.Loading("Recibiendo"))
            {
                // Returning inside the using block still disposes the dialog.
                if (!WebAPI.CheckConnection()) return;
                try
                {
                    using (WebAPI api = new WebAPI())
                    {
                        StudentStatistics statistics = await api.getAPI.GetStudentStatistics(MasterViewModel.Instance.CurrentStudent.ID);
                        if (statistics!=null)
                        {
                            // The statistics page is opened on App.Navigation and not on this
                            // page's Navigation.
                            await StatisticsPage.Open(App.Navigation.Navigation, statistics);
                        }
                    }
                }

                catch (Exception x)
                {
                    dlg.Hide();
                    UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(x), "", "OK");

                }
            }
        }

        /// <summary>
        /// Only acts when the index changes. For example, ShowFolder(1) from 0 shows the contacts,
        /// hides the notes and disables saving, because CanExecute needs _folder == 0.
        /// </summary>
        public void ShowFolder(int index)
        {
            if (_folder != index)
            {
                _folder = index;
                NotesView.IsVisible = (index == 0);
                ContactView.IsVisible = (index == 1);
                saveNotesCommand.ChangeCanExecute();
            }
        }

        async Task SaveNotes_Clicked()
        {
            // The IsBusy flag and the CanExecute refresh together keep the button disabled while a
            // save is running.
            if (IsBusy) return;
            IsBusy = true;
            saveNotesCommand.ChangeCanExecute();

            try
            {
                using (IProgressDialog dlg = UserDialogs.Instance.Loading("Enviando"))
                {
                    await System.Threading.Tasks.Task.Delay(200);

                    if (WebAPI.CheckConnection())
                    {
                        try
                        {
                            using (WebAPI api = new WebAPI())
                            {
                                bool save = await api.getAPI.SetStudentNotes(MasterViewModel.Instance.CurrentStudent.ID, TeacherNotes.Text, Comments.Text);
                                // A false result leaves the local student and the database
                                // unchanged and shows no message.
                                if (save)
                                {
                                    MasterViewModel.Instance.CurrentStudent.TeacherNotes = TeacherNotes.Text;
                                    MasterViewModel.Instance.CurrentStudent.Comments = Comments.Text;
                                    // Writes the updated student row so the notes survive without
                                    // reloading from the server.
                                    DBManager.getDB().Database.Update(MasterViewModel.Instance.CurrentStudent);
                                }
                            }
                        }
                        catch (Exception x)
                        {
                            dlg.Hide();
                            UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(x), "", "OK");

                        }
                    }
                }
            }
            catch (Exception x) {
                // Catches errors raised outside the inner try, such as creating the loading
                // dialog. The finally block resets the state again in either case.
                IsBusy = false;
                saveNotesCommand.ChangeCanExecute();
                UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(x), "", "OK");
            }
            finally
            {
                IsBusy = false;
                saveNotesCommand.ChangeCanExecute();
            }
        }


        /// <summary>
        /// CanExecute needs three things: no save running, the EditStudent bit set in the teacher's
        /// permissions, and the notes panel shown. For example, permissions without that bit give 0
        /// for the AND, so the button stays disabled.
        /// </summary>
        public Command SaveNotesCommand
        {
            get
            {
                return saveNotesCommand ?? (saveNotesCommand = new Command(async () => { await SaveNotes_Clicked(); },
                    () => { return !IsBusy && (App.CurrentTeacher.Permissions & TeacherPermissionsEnum.EditStudent) != 0 && (_folder==0); }));
            }
        }


    }
}
