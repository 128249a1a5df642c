/*
 * The chat with one pupil's family. Plain text goes through MessagingViewModel.SendMessage.
 * Attachments come from the attach sheet, the camera, the recorder pages or a file shared into the
 * app. Picked files are first copied from their URIs into temp files, then either sent as
 * documents (PDF) or passed through PhotoConfirmationPage, whose callback sends them as photos.
 * The recorders return files through static callbacks that the constructor sets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Dortatro.Media;
using Dortatro.Pages;
using Dortatro.Pages.Messaging;
using Dortatro.Utils;
using KidsBookTeacher.Model;
using KidsBookTeacher.PictureGallery;
using KidsBookTeacher.ViewModels;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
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
            // The recorder pages report back through static delegates, so the most recently built
            // MessagingPage is the one that receives and sends the recordings.
            VideoRecorderPage.OnVideoRecorded = OnVideoRecorded;
            AudioRecorderPage.OnAudioRecorded = OnAudioRecorded;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Set only once; later appearances reuse the same view model.
            if (BindingContext == null)
            {
                BindingContext = MessagingViewModel.Instance;
            }
            // The order matters: load first, then mark as read, then scroll to the last message
            // (null when the list is empty).
            MessagingViewModel.Instance.LoadData();
            MessagingViewModel.Instance.MarkMessagesAsReaded();
            lstLiew.ScrollTo(MessagingViewModel.Instance.Messages.LastOrDefault(), ScrollToPosition.End, false);
        }

        async void OnSendClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(inputBox.Text)) return;
            // The box is cleared only when the send succeeds, so a failed send keeps the teacher's
            // text.
            if (await MessagingViewModel.Instance.SendMessage(inputBox.Text.Trim(), null))
            {
                inputBox.Text = "";
            }
        }

        void OnFastMessagesClicked(object sender, EventArgs e)
        {
            ShowFastMessages(AppData.FAST_MESSAGES_SINGLE, inputBox);
        }

        /// <summary>The quick replies: the one picked goes to the box, where the teacher may complete it.</summary>
        internal static void ShowFastMessages(string[] texts, Editor box)
        {
            // The destructive "Cancelar" button is added last, after the replies.
            var config = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Respuestas rápidas");
            foreach (var text in texts)
            {
                // Each lambda captures its own text, so a tap puts that reply in the box and
                // replaces what was there.
                config.Add(text, () => box.Text = text);
            }
            UserDialogs.Instance.ActionSheet(config);
        }

        /// <summary>
        /// What can go with a message: photos from the gallery or the camera (previewed, and edited
        /// where the school has the photo editor), a video, an audio, a PDF, the file another app
        /// shared into this one, or a message copied from another pupil's conversation.
        /// </summary>
        void OnAttachClicked(object sender, EventArgs e)
        {
            var config = new ActionSheetConfig().SetDestructive("Cancelar").SetTitle("Adjuntar");
            config.Add("Fotos de la galería", async () => await ConfirmPhotos(await App.imagetool.OpenPhotoGallery()));
            config.Add("Hacer una foto", async () => await TakePhoto());
            config.Add("Grabar vídeo", async () => await Navigation.PushAsync(new VideoRecorderPage(), false));
            config.Add("Grabar audio", async () => await Navigation.PushAsync(new AudioRecorderPage(), false));
            config.Add("Documento PDF", async () => await SendPicked(await App.imagetool.OpenPDFGallery()));
            // Offered only while a file shared from another app is waiting; SendPicked clears it
            // once it is used.
            if (App.SharedFileType == SharedFileTypeEnum.File && App.SharedPickedFile != null)
            {
                config.Add("Fichero recibido: " + App.SharedPickedFile.Filename, async () => await SendPicked(new List<PickedFileData> { App.SharedPickedFile }));
            }
            if (App.SharedFileType == SharedFileTypeEnum.Copied && App.CopiedMessage != null)
            {
                // The copied message's text is passed together with the message itself, so
                // SendMessage can take its content from it.
                config.Add("Mensaje copiado", async () => await MessagingViewModel.Instance.SendMessage(App.CopiedMessage.Text, App.CopiedMessage));
            }
            UserDialogs.Instance.ActionSheet(config);
        }

        async void OnMessageTapped(object sender, ItemTappedEventArgs e)
        {
            await MessagingViewModel.Instance.OpenMessage((Message)e.Item);
        }

        async void OnGalleryClicked(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new GalleryPage(), false);
        }

        async Task TakePhoto()
        {
            // Without camera permission, nothing happens.
            if (!await PermissionChecker.HasPermission(Permission.Camera)) return;
            // The photo is not saved to the phone's album.
            var file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions { SaveToAlbum = false, DefaultCamera = CameraDevice.Rear });
            // A null file means the camera was closed without taking a photo.
            if (file != null)
            {
                PhotoConfirmationPage.OpenDialog(Navigation, new List<string> { file.Path }, OnPhotosConfirmed);
            }
        }

        /// <summary>Copies picked files out of the phone's content URIs into temp files with their names.</summary>
        static List<string> CopyPicked(List<PickedFileData> picked)
        {
            var files = new List<string>();
            // A null list counts as no files.
            foreach (var item in picked ?? new List<PickedFileData>())
            {
                // Each file gets its own GUID folder (32 hex digits with format "N") but keeps its
                // name, so two picks named "foto.jpg" do not overwrite each other.
                var file = Path.Combine(App.imagetool.getFolder(FolderTypeEnum.TEMP), Guid.NewGuid().ToString("N"), item.Filename);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Both streams are disposed after the copy, including when it throws.
                using (var source = App.imagetool.GetStreamFromURI(item.URI))
                using (var target = File.Create(file))
                {
                    source.CopyTo(target);
                }
                files.Add(file);
            }
            return files;
        }

        async Task ConfirmPhotos(List<PickedFileData> picked)
        {
            var files = CopyPicked(picked);
            // The limit is checked after copying, so it counts the files that were actually
            // copied.
            if (files.Count > AppData.MAX_PHOTO_SEND)
            {
                UserDialogs.Instance.Alert("Puede enviar como máximo " + AppData.MAX_PHOTO_SEND + " fotos a la vez", "", "OK");
                return;
            }
            if (files.Count > 0)
            {
                PhotoConfirmationPage.OpenDialog(Navigation, files, OnPhotosConfirmed);
            }
            // Only the alert and the dialog open here, so this yield is the method's only await.
            await Task.Yield();
        }

        /// <summary>A PDF is sent as a document; an image goes through the photo preview.</summary>
        async Task SendPicked(List<PickedFileData> picked)
        {
            // Contains compares by reference, because PickedFileData defines no equality; it is
            // true only when the list is the App.SharedPickedFile object itself, as in the attach
            // sheet.
            var shared = picked?.Contains(App.SharedPickedFile) == true;
            var files = CopyPicked(picked);
            if (shared)
            {
                // Clearing the shared file removes its entry from the next attach sheet.
                App.SharedFileType = SharedFileTypeEnum.None;
                App.SharedPickedFile = null;
            }
            // The extension is compared in lower case, so "Informe.PDF" is sent as a document.
            var documents = files.Where(f => Path.GetExtension(f).ToLowerInvariant() == ".pdf").ToList();
            if (documents.Count > 0)
            {
                await MessagingViewModel.Instance.SendFiles(documents, MessageContentType.Document);
            }
            // Every other file goes to the photo preview, whatever its type.
            var photos = files.Except(documents).ToList();
            if (photos.Count > 0)
            {
                PhotoConfirmationPage.OpenDialog(Navigation, photos, OnPhotosConfirmed);
            }
        }

        /// <summary>
        /// Called by PhotoConfirmationPage with the photos the teacher accepted.
        /// </summary>
        async void OnPhotosConfirmed(object sender, List<string> photos)
        {
            await MessagingViewModel.Instance.SendFiles(photos, MessageContentType.Photo);
        }

        async void OnVideoRecorded(object sender, List<string> videos)
        {
            await MessagingViewModel.Instance.SendFiles(videos, MessageContentType.Video);
        }

        async void OnAudioRecorded(object sender, List<string> audios)
        {
            await MessagingViewModel.Instance.SendFiles(audios, MessageContentType.Audio);
        }
    }
}
