using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Dortatro.Media;
using Dortatro.Utils;
using KidsBook.WebAPI;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.PictureGallery;
using Newtonsoft.Json;
using Refit;
using Xamarin.Forms;

namespace KidsBookTeacher.ViewModels
{
    /// <summary>The conversation with the current pupil's family, and the download of new messages.</summary>
    class MessagingViewModel : BaseViewModel
    {
        static MessagingViewModel _instance;

        public static MessagingViewModel Instance
        {
            get
            {
                if (_instance == null) _instance = new MessagingViewModel();
                return _instance;
            }
        }

        public NotifyList<Message> Messages { get; } = new NotifyList<Message>();

        /// <summary>The current pupil's messages, oldest first.</summary>
        public void LoadData()
        {
            Messages.Clear();
            var student = MasterViewModel.Instance.CurrentStudent;
            if (student != null)
            {
                Messages.AddRange(DBManager.getDB().Database.Table<Message>().Where(x => x.StudentID == student.ID).OrderBy(x => x.Timestamp).ToList());
            }
            Messages.Notify();
        }

        /// <summary>Marks the current pupil's messages read and clears their new-message marks.</summary>
        public void MarkMessagesAsReaded()
        {
            var student = MasterViewModel.Instance.CurrentStudent;
            if (student == null) return;
            var db = DBManager.getDB().Database;
            db.Execute("UPDATE Messages2 SET Readed = 1 WHERE StudentID = ?", student.ID);
            UpdateNewMessageMarks();
            student.HasNewMessages = false;
            student.HasNewPrivateMessages = false;
        }

        /// <summary>
        /// Sends a text to the current pupil's family, or a copy of another pupil's message; the
        /// message is stored with the server's ID.
        /// </summary>
        public async Task<bool> SendMessage(string text, Message copied)
        {
            var message = NewMessage(copied?.ContentType ?? MessageContentType.Text);
            message.Text = text;
            message.MessageToCopyID = copied?.ServerID;
            int id = await Send(message);
            if (id < 0) return false;
            message.ID = id;
            message.ServerID = id;
            // The copy keeps a file of its own, so deleting one message leaves the other's photo.
            if (!string.IsNullOrEmpty(copied?.PhotoFilename)) File.Copy(copied.PhotoFilename, message.PhotoFilename = FileOf(message), true);
            // The row keeps the server's ID (a plain insert would number it anew).
            DBManager.getDB().Database.InsertOrReplace(message);
            LoadData();
            return true;
        }

        /// <summary>
        /// Sends each file to the current pupil's family as a message of that content type: photos
        /// resized to MediaSettings, photos and videos with their thumbnails. Each sent file is
        /// kept in the photo folder under the message's ID.
        /// </summary>
        public async Task SendFiles(List<string> files, MessageContentType contenttype)
        {
            var imagetool = App.imagetool;
            using (var dlg = UserDialogs.Instance.Loading("Enviando"))
            {
                if (!WebAPI.CheckConnection(true)) return;
                try
                {
                    foreach (var picked in files)
                    {
                        var file = picked;
                        var thumb = Media.GetNewFilename(".jpg", FolderTypeEnum.TEMP);
                        if (contenttype == MessageContentType.Photo)
                        {
                            file = Media.GetNewFilename(".jpg", FolderTypeEnum.TEMP);
                            imagetool.ResizeImage(picked, file, MediaSettings.MAX_PHOTO_SIZE, MediaSettings.MAX_PHOTO_SIZE, MediaSettings.PHOTO_QUALITY, false);
                            imagetool.ResizeImage(file, thumb, MediaSettings.THUMB_SIZE, MediaSettings.THUMB_SIZE, MediaSettings.THUMB_QUALITY, false);
                        }
                        else if (contenttype == MessageContentType.Video)
                        {
                            await imagetool.SaveVideoThumnail(file, thumb, MediaSettings.THUMB_QUALITY);
                        }
                        var message = NewMessage(contenttype);
                        message.Text = contenttype == MessageContentType.Document ? Path.GetFileName(picked) : null;
                        message.Thumb = File.Exists(thumb) ? File.ReadAllBytes(thumb) : null;
                        int id;
                        using (var api = new WebAPI())
                        using (var stream = File.OpenRead(file))
                        {
                            id = await api.getAPI.SendFileMessage(JsonConvert.SerializeObject(message), new StreamPart(stream, Path.GetFileName(file)));
                        }
                        if (id < 0) continue;
                        message.ID = id;
                        message.ServerID = id;
                        message.PhotoFilename = FileOf(message);
                        File.Copy(file, message.PhotoFilename, true);
                        if (message.Thumb != null) StreamUtils.SaveByteArrayToFile(message.ThumbFileName, message.Thumb);
                        DBManager.getDB().Database.InsertOrReplace(message);
                    }
                }
                catch (Exception e)
                {
                    dlg.Hide();
                    UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(e), "", "OK");
                }
            }
            LoadData();
        }

        /// <summary>
        /// Opens the file of a message: a photo in the viewer, anything else on the phone. A file
        /// still on the server (only its thumbnail, or nothing, is here) is downloaded first.
        /// </summary>
        public async Task OpenMessage(Message message)
        {
            if (message.ContentType == MessageContentType.Text || message.ContentType == MessageContentType.URL) return;
            if (string.IsNullOrEmpty(message.PhotoFilename) || !File.Exists(message.ImageFileName))
            {
                using (var dlg = UserDialogs.Instance.Loading("Recibiendo"))
                {
                    if (!WebAPI.CheckConnection(true)) return;
                    try
                    {
                        using (var api = new WebAPI())
                        using (var response = await api.getAPI.GetMessageFile(message.ServerID))
                        {
                            if (!response.IsSuccessStatusCode) return;
                            message.PhotoFilename = FileOf(message);
                            await StreamUtils.SaveStreamToFile(message.PhotoFilename, await response.Content.ReadAsStreamAsync());
                            message.IsThumb = false;
                            DBManager.getDB().Database.Update(message);
                        }
                    }
                    catch (Exception e)
                    {
                        dlg.Hide();
                        UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(e), "", "OK");
                        return;
                    }
                }
                LoadData();
            }
            if (message.ContentType == MessageContentType.Photo)
            {
                await ZoomViewerPage.OpenPhoto(message.ImageFileName);
            }
            else
            {
                App.imagetool.OpenFile(message.ImageFileName);
            }
        }

        /// <summary>Where a message's whole file is kept: the photo folder, under the message's ID.</summary>
        static string FileOf(Message message)
        {
            return Path.Combine(App.PhotoFolderPath, message.ServerID + DocumentUtils.GetFileExtension(message.ContentType));
        }

        /// <summary>A message from the teacher to the current pupil's family, written now.</summary>
        static Message NewMessage(MessageContentType contenttype)
        {
            var student = MasterViewModel.Instance.CurrentStudent;
            return new Message
            {
                SchoolID = student.SchoolID,
                StudentID = student.ID,
                GroupID = student.GroupID,
                TeacherID = App.CurrentTeacher.ID,
                SenderName = App.CurrentTeacher.Name,
                Sender = AppData.SENDER_TYPE,
                MessageType = MessageTypeEnum.Direct,
                Timestamp = DateTime.Now,
                ContentType = contenttype,
                Readed = true
            };
        }

        /// <summary>Sends a message to the server; its new ID, or -1 when it was not sent.</summary>
        public static async Task<int> Send(Message message)
        {
            using (var dlg = UserDialogs.Instance.Loading("Enviando"))
            {
                if (!WebAPI.CheckConnection(true)) return -1;
                try
                {
                    using (var api = new WebAPI())
                    {
                        return await api.getAPI.SendMessage(message);
                    }
                }
                catch (Exception e)
                {
                    dlg.Hide();
                    UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(e), "", "OK");
                    return -1;
                }
            }
        }

        /// <summary>Directors delete any message; in premium schools, teachers with the permission delete their own.</summary>
        public static bool CanDelete(Message message)
        {
            return App.CurrentTeacher.IsDirector || (App.CurrentSchool.Edition == EditionsEnum.PREMIUM && App.CurrentTeacher.Permissions.HasFlag(TeacherPermissionsEnum.DeleteMessages) && message.Sender == MessageSenderEnum.Teacher && message.TeacherID == App.CurrentTeacher.ID);
        }

        /// <summary>Deletes a message on the server and here, after the person confirms.</summary>
        public async Task DeleteMessage(Message message)
        {
            if (!await UserDialogs.Instance.ConfirmAsync("¿Está seguro que quiere borrar el mensaje?", "Aviso", "SI", "NO")) return;
            using (var dlg = UserDialogs.Instance.Loading("Eliminando"))
            {
                if (!WebAPI.CheckConnection(true)) return;
                try
                {
                    bool deleted;
                    using (var api = new WebAPI())
                    {
                        deleted = await api.getAPI.DeleteMessage(message.ServerID);
                    }
                    if (deleted)
                    {
                        RemoveMessage(message.ID);
                    }
                }
                catch (Exception e)
                {
                    dlg.Hide();
                    UserDialogs.Instance.Alert(WebAPI.GetExceptionMessage(e), "", "OK");
                }
            }
        }

        /// <summary>Downloads the new messages of a pupil (or of the whole school when null) and tells the lists.</summary>
        public static async Task DownloadNewMessages(Student student)
        {
            if (!WebAPI.CheckConnection()) return;
            try
            {
                using (var api = new WebAPI())
                {
                    await DownloadNewMessages(api, student, true);
                }
            }
            catch (Exception)
            {
                // A notice that cannot be fetched now is fetched with the next sync.
            }
        }

        /// <summary>
        /// Stores the messages received since the newest one stored, with their thumbnails, and
        /// marks the pupils with unread ones; with notify, the open lists reload.
        /// </summary>
        public static async Task DownloadNewMessages(WebAPI api, Student student, bool notify)
        {
            var db = DBManager.getDB().Database;
            int schoolID = App.CurrentTeacher.SchoolID;
            // A pupil's download starts after that pupil's newest message, so a pupil whose notice comes later misses none;
            // the school-wide one no later than the newest that the last school-wide one brought, as a notice brings one pupil's alone.
            string sinceKey = "MessagesSince" + schoolID;
            int since = db.ExecuteScalar<int>("SELECT COALESCE(MAX(_id),0) FROM Messages2 WHERE SchoolID = ? AND Sender <> ? AND (? IS NULL OR StudentID = ?)", schoolID, (int)MessageSenderEnum.Teacher, student?.ID, student?.ID);
            if (student == null) since = Math.Min(since, Xamarin.Essentials.Preferences.Get(sinceKey, 0));
            var messages = await api.getAPI.GetNewMessages(since, student?.ID).ConfigureAwait(false);
            if (messages == null) return;
            foreach (var message in messages)
            {
                if (db.Find<Message>(message.ID) != null) continue;
                message.ServerID = message.ID;
                if (message.Thumb != null)
                {
                    StreamUtils.SaveByteArrayToFile(message.ThumbFileName, message.Thumb);
                    message.IsThumb = true;
                }
                db.InsertOrReplace(message);
            }
            if (student == null && messages.Count > 0) Xamarin.Essentials.Preferences.Set(sinceKey, messages.Max(x => x.ID));
            UpdateNewMessageMarks();
            if (notify)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    MessagingCenter.Send("", "NewMessages", student?.ID.ToString());
                    if (student != null && MasterViewModel.Instance.CurrentStudent?.ID == student.ID)
                    {
                        Instance.LoadData();
                    }
                });
            }
        }

        /// <summary>Drops the messages that were deleted elsewhere, once each.</summary>
        public static void RemoveDeletedMessages()
        {
            var db = DBManager.getDB().Database;
            foreach (var deleted in db.Table<DeletedMessage>().Where(x => !x.Deleted).ToList())
            {
                RemoveMessage(deleted.DeletedMessageID);
                deleted.Deleted = true;
                db.Update(deleted);
            }
        }

        static void RemoveMessage(int id)
        {
            var db = DBManager.getDB().Database;
            var message = db.Find<Message>(id);
            if (message == null) return;
            foreach (var file in new[] { message.PhotoFilename, message.ThumbFileName })
            {
                if (!string.IsNullOrEmpty(file) && File.Exists(file)) File.Delete(file);
            }
            db.Delete(message);
        }

        /// <summary>A pupil, and its group, is marked while it has unread messages from the family.</summary>
        static void UpdateNewMessageMarks()
        {
            var db = DBManager.getDB().Database;
            db.Execute("UPDATE Students SET HasNewMessages = EXISTS(SELECT 1 FROM Messages2 WHERE StudentID = Students._id AND Readed = 0 AND Sender <> ?), HasNewPrivateMessages = EXISTS(SELECT 1 FROM Messages2 WHERE StudentID = Students._id AND Readed = 0 AND Sender <> ? AND IsPrivate = 1)", (int)MessageSenderEnum.Teacher, (int)MessageSenderEnum.Teacher);
            db.Execute("UPDATE Groups SET HasNewMessages = EXISTS(SELECT 1 FROM Students WHERE GroupID = Groups._id AND HasNewMessages = 1), HasNewPrivateMessages = EXISTS(SELECT 1 FROM Students WHERE GroupID = Groups._id AND HasNewPrivateMessages = 1)");
        }
    }
}
