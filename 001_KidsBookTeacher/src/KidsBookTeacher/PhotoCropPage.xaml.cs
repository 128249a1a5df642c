/*
 * Shows a photo in an image editor with a square crop frame, and on confirmation crops it, saves
 * it at profile size and uploads it as the current student's photo. The constructor sets the
 * editor source, and ImageLoaded switches on 1:1 cropping. CropImageCommand runs Ok_Clicked, whose
 * Save raises ImageSaving, which passes the saved stream to the static SetStudentPhoto. That
 * method writes the stream to a temp file, resizes it into a second temp file and uploads the
 * bytes under a token the progress dialog can cancel. On success it stores the file locally,
 * refreshes views and caches on the main thread and can pop the page.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using KidsBook.WebAPI;
using KidsBookTeacher.Helpers;
using Dortatro.Media;
using Dortatro.Utils;
using KidsBookTeacher.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Syncfusion.SfImageEditor.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using System.IO;
using FFImageLoading.Cache;
using FFImageLoading;

namespace KidsBookTeacher
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PhotoCropPage : ContentPage
    {
        /// <summary>
        /// Set on the first confirm and never cleared; the command's CanExecute returns its
        /// negation, so crop and save run at most once per page.
        /// </summary>
        private bool _cropped = false;

        public PhotoCropPage(string photo)
        {
            InitializeComponent();
            // Bindings then resolve against this page's own properties, such as CropImageCommand.
            this.BindingContext = this;

            this.PhotoEditor.Source = photo;
        }

        private void PhotoEditor_ImageLoaded(object sender, ImageLoadedEventArgs args)
        {
            // The 1:1 ratio gives a square crop frame, matching the square PROFILE_PHOTO_SIZE
            // output.
            this.PhotoEditor.ToggleCropping(1, 1);
        }

        private void Ok_Clicked()
        {
            _cropped = true;
            // Raised before cropping so bound controls are disabled at once.
            CropImageCommand.ChangeCanExecute();

            this.PhotoEditor.Crop();
            this.PhotoEditor.Save("jpg", new Size(AppData.PROFILE_PHOTO_SIZE, AppData.PROFILE_PHOTO_SIZE));
        }

        async void PhotoEditor_ImageSaving(object sender, ImageSavingEventArgs args)
        {
            if (!args.Cancel)
            {
                await PhotoCropPage.SetStudentPhoto(args.Stream, true);
            }
        }

        public static async Task SetStudentPhoto(Stream sphoto, bool pop)
        {
            // Cancelled by the dialog's Cancel button; the token goes to the upload and is checked
            // again after it returns.
            var cts = new CancellationTokenSource();

            var progressConfig = new ProgressDialogConfig()
                .SetTitle("")
                .SetIsDeterministic(false)
                .SetMaskType(MaskType.Black)
                .SetCancel("Cancelar", () => cts.Cancel());

            using (var dlg = UserDialogs.Instance.Progress(progressConfig))
            {
                try
                {
                    var tempfname = Media.GetNewFilename(".jpg", FolderTypeEnum.TEMP);
                    await StreamUtils.SaveStreamToFile(tempfname, sphoto);

                    string resizedfname = Media.GetNewFilename(".jpg", FolderTypeEnum.TEMP);
                    App.imagetool.ResizeImage(tempfname, resizedfname, AppData.PROFILE_PHOTO_SIZE, AppData.PROFILE_PHOTO_SIZE, AppData.PROFILE_PHOTO_QUALITY, false);

                    byte[] photo = StreamUtils.GetFileAsByteArray(resizedfname);

                    using (WebAPI api = new WebAPI())
                    {
                        var res = await api.getAPI.SetStudentPhoto(MasterViewModel.Instance.CurrentStudent.ID, photo, cts.Token);
                        // A cancel during the call counts as failure even if the server returned
                        // true.
                        if (!cts.IsCancellationRequested && res)
                        {
                            StreamUtils.SaveByteArrayToFile(MasterViewModel.Instance.CurrentStudent.ImageFileName, photo);
                            // Posted to the main thread and not awaited, so the using block and
                            // its dialog end without waiting for this work.
                            MainThread.BeginInvokeOnMainThread(async () =>
                            {
                                GroupViewModel.Instance.LoadData(false, true);
                                // The local file keeps the same name, so its cache entry is
                                // dropped to make the image reload with the new content.
                                await ImageService.Instance.InvalidateCacheEntryAsync(MasterViewModel.Instance.CurrentStudent.ImageFileName, CacheType.All, false);
                                MasterViewModel.Instance.CurrentStudent.NotifyImageFileName.Notify();
                                if (pop)
                                {
                                    await Task.Yield();
                                    await App.Navigation.PopAsync();
                                }
                            });

                        }
                        else
                        {
                            dlg.Hide();
                            UserDialogs.Instance.Alert("Operación cancelada o errónea", "", "OK");
                        }
                    }

                }
                catch (Exception e)
                {
                    dlg.Hide();
                    UserDialogs.Instance.Alert(KidsBook.WebAPI.WebAPI.GetExceptionMessage(e), "", "OK");
                }
            }
        }
        
        public void OnRotateClicked(object sender, EventArgs e)
        {
            this.PhotoEditor.Rotate();
            // Cropping is switched on again with the 1:1 ratio after the rotation.
            this.PhotoEditor.ToggleCropping(1, 1);
        }

        public Command CropImageCommand
        {
            get
            {

                // Created on first access and reused afterwards, so ChangeCanExecute affects the
                // same instance that bindings hold.
                return cropImageCommand ?? (cropImageCommand = new Command(Ok_Clicked, () => !_cropped));
            }
        }

        Command cropImageCommand;
    }
}
