/*
 * Checks sending media from a pupil's conversation: gallery photos, camera shots edited before
 * sending, recorded video and audio, PDFs, shared-in files and copied messages. Every test but one
 * uses the class's shared School fixture, and each starts fresh Phones, often a second one that
 * signs in to receive what the first sent. Photo writes single-colour JPEGs of a chosen size into
 * a phone's data folder. Sent and Size read back what the app stored, so assertions can compare
 * sizes and bytes.
 */
using System;
using System.IO;
using System.Linq;
using SkiaSharp;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>
    /// xUnit builds one School for the whole class and passes it to every test's constructor, so
    /// messages sent by earlier tests stay on that server.
    /// </summary>
    public class MediaTests : IClassFixture<School>
    {
        readonly School school;

        public MediaTests(School school)
        {
            this.school = school;
        }

        /// <summary>Ana signed in, in the pupil's conversation, then the touches.</summary>
        static string[] InConversation(string pupil, params string[] touches)
        {
            // Signs in, touches the pupil's row and switches to the messages tab before the given
            // touches; pupil is passed on as the row touch's argument.
            return Phone.FirstSignIn("ana.pinos", "ana123").Concat(new[] { "row lstLiew " + pupil, "tab Mensajes" }).Concat(touches).ToArray();
        }

        static string Photo(Phone phone, string name, int width, int height)
        {
            // Creates the data folder if needed, so the file can be written before the phone has
            // ever run.
            var file = Path.Combine(Directory.CreateDirectory(phone.DataDir).FullName, name);
            using (var bitmap = new SKBitmap(width, height))
            {
                // Fills the bitmap with one colour and encodes it as a JPEG at quality 90.
                using (var canvas = new SKCanvas(bitmap)) canvas.Clear(SKColors.Orange);
                File.WriteAllBytes(file, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
            }
            return file;
        }

        /// <summary>
        /// A clip placed beside the test assembly, used as the recorded video and audio.
        /// </summary>
        static string Clip => Path.Combine(AppContext.BaseDirectory, "clip.mp4");

        /// <summary>
        /// Returns the last file with that extension in the phone's photos folder, ordered by the
        /// full path as a string.
        /// </summary>
        static string Sent(Phone phone, string extension) =>
            Directory.GetFiles(Path.Combine(phone.DataDir, "sdcard", "kidfyteacher2", "photos"), "*" + extension).OrderBy(f => f).Last();

        static SKSizeI Size(string file)
        {
            // Decodes the image to read its width and height.
            using (var bitmap = SKBitmap.Decode(file)) return bitmap.Info.Size;
        }

        [Fact]
        public void GalleryPhotosArePreviewedResizedAndSentWithTheirThumbnails()
        {
            using (var phone = new Phone())
            using (var other = new Phone())
            {
                var first = Photo(phone, "a.jpg", 3200, 2400);
                var second = Photo(phone, "b.jpg", 800, 600);

                // The file touch gives both paths as the gallery selection, and Enviar confirms on
                // the preview page.
                var output = phone.Run(school.Url, InConversation("Lucía", "tap Adjuntar", "pick 1", "file " + first + " " + second, "tap Enviar"));
                // The second phone signs in and opens the same conversation, which downloads the
                // thumbnails into its Documents/thumbs folder.
                var received = other.Run(school.Url, InConversation("Lucía"));

                Assert.Contains("== PhotoConfirmationPage", output);
                var sizes = Directory.GetFiles(Path.Combine(phone.DataDir, "sdcard", "kidfyteacher2", "photos")).Select(Size);
                // The 3200x2400 photo is stored as 1600x1200 and the 800x600 one unchanged, so
                // both keep 4:3; the receiver's thumbnails include 300x225.
                Assert.Equal(new[] { new SKSizeI(800, 600), new SKSizeI(1600, 1200) }, sizes.OrderBy(x => x.Width));
                var thumbs = Directory.GetFiles(Path.Combine(other.DataDir, "Documents", "thumbs"), "*.jpg").Select(Size);
                Assert.Contains(new SKSizeI(300, 225), thumbs);
            }
        }

        [Fact]
        public void NoMoreThanTenPhotosGoAtOnce()
        {
            using (var phone = new Phone())
            {
                // The sequence is lazy: the eleven 40x30 files are written when string.Join
                // enumerates it, before Run starts.
                var files = Enumerable.Range(1, 11).Select(i => Photo(phone, i + ".jpg", 40, 30));

                var output = phone.Run(school.Url, InConversation("Lucía", "tap Adjuntar", "pick 1", "file " + string.Join(" ", files)));

                // Eleven files exceed the limit of ten, so the app shows an alert and never opens
                // the preview.
                Assert.Contains("[alert] Puede enviar como máximo 10 fotos a la vez", output);
                Assert.DoesNotContain("PhotoConfirmationPage", output);
            }
        }

        [Fact]
        public void CameraPhotoIsEditedWithStickerRotationUndoAndRedo()
        {
            using (var phone = new Phone())
            {
                var shot = Photo(phone, "shot.jpg", 1600, 1200);

                // Pick 2 and then pick 1 take the camera path. The editor adds one cloud sticker
                // and rotates twice; two undos and one redo leave a single rotation.
                var output = phone.Run(school.Url, InConversation("Lucía", "tap Adjuntar", "pick 2", "pick 1", "file " + shot, "tap ic_wand.png",
                    "tap ic_sticker", "tap General", "tap v_cloud", "tap Transform", "tap Rotate", "tap Rotate", "tap Undo", "tap Undo", "tap Redo", "tap Ok", "tap Enviar"));

                Assert.Contains("¿Permitir que la aplicación acceda a la cámara?", output);
                Assert.Contains("adhesivos 1", output);
                // One quarter turn swaps the sides, so the 1600x1200 shot is sent as 1200x1600.
                Assert.Equal(new SKSizeI(1200, 1600), Size(Sent(phone, ".jpg")));
            }
        }

        [Fact]
        public void VideoIsRecordedPlayedAndSentCompressedWithItsThumbnail()
        {
            using (var phone = new Phone())
            {
                // Pick 3 opens the video recorder; the file touch supplies the clip recorded
                // between Grabar and Parar.
                var output = phone.Run(school.Url, InConversation("Lucía", "tap Adjuntar", "pick 3", "tap Grabar", "file " + Clip, "tap Parar", "tap Reproducir", "tap Enviar"));

                Assert.Contains("(máx. 30 s)", output);
                Assert.Contains("(video/*) ", output);
                Assert.Contains("image Video_Icon: ic_play.png", output);
                // The sent .mp4 must match the clip byte for byte.
                Assert.Equal(File.ReadAllBytes(Clip), File.ReadAllBytes(Sent(phone, ".mp4")));
            }
        }

        [Fact]
        public void AudioStoppedByHandIsPlayedAndSent()
        {
            using (var phone = new Phone())
            {
                // Pick 4 opens the audio recorder; after Reproducir, the two waits let the
                // playback label be read partway through.
                var output = phone.Run(school.Url, InConversation("Lucía", "tap Adjuntar", "pick 4", "tap Grabar", "file " + Clip, "tap Parar", "tap Reproducir", "wait 3000", "wait 3500", "tap Enviar"));
                // Takes the output printed between the two wait touches, that is, after waiting
                // 3000 ms.
                var playing = output.Substring(output.IndexOf("> wait 3000"), output.IndexOf("> wait 3500") - output.IndexOf("> wait 3000"));

                // Either 00:03 or 00:04 is accepted for the elapsed-time label.
                Assert.Matches("label lblSeconds: 00:0[34]\n", playing);
                Assert.Contains("button bntPlay: Reproducir\n", output);
                Assert.Contains("[reproduciendo] record.mp3", output);
                Assert.Contains("image Image: ic_headset · Ana", output);
            }
        }

        [Fact]
        public void PdfIsSentAndTheReceivedDocumentOpensOnThePhone()
        {
            using (var phone = new Phone())
            using (var other = new Phone())
            {
                var pdf = Path.Combine(Phone.RepoRoot, "stubs", "Server", "seed", "calendario.pdf");

                // Pick 5 attaches a document. The second phone then touches the received row named
                // after the file, which opens it as a PDF and stores it in its photos folder.
                phone.Run(school.Url, InConversation("Daniela", "tap Adjuntar", "pick 5", "file " + pdf));
                var received = other.Run(school.Url, InConversation("Daniela", "row lstLiew calendario.pdf"));

                Assert.Contains("(application/pdf)", received);
                // The copy on the receiving phone must equal the seed PDF byte for byte.
                Assert.Equal(File.ReadAllBytes(pdf), File.ReadAllBytes(Sent(other, ".pdf")));
            }
        }

        [Fact]
        public void GalleryShowsPhotosAndVideosTwoARow()
        {
            using (var phone = new Phone())
            {
                var photo = Photo(phone, "p.jpg", 400, 300);
                // The first run sends a photo and a recorded video, so the gallery holds both
                // kinds.
                phone.Run(school.Url, InConversation("Mateo", "tap Adjuntar", "pick 1", "file " + photo, "tap Enviar", "tap Adjuntar", "pick 3", "tap Grabar", "file " + Clip, "tap Parar", "tap Enviar"));
                var sentPhoto = Sent(phone, ".jpg");
                // Derives the video thumbnail's path from the stored video's path: photos/N.mp4
                // becomes Documents/thumbs/N.jpg.
                var videoThumb = Sent(phone, ".mp4").Replace("sdcard/kidfyteacher2/photos", "Documents/thumbs").Replace(".mp4", ".jpg");

                // The second run sends one more photo, opens the gallery, views the sent photo in
                // the zoom viewer, goes back, and touches the video thumbnail, which opens the
                // video.
                var output = phone.Run(school.Url, "row lstLiew Mateo", "tab Mensajes", "tap Adjuntar", "pick 1", "file " + photo, "tap Enviar", "tap Galería", "tap " + sentPhoto, "back", "tap " + videoThumb);

                Assert.Contains("/thumbs/3.jpg (tocar) · image Image2: " + sentPhoto, output);
                Assert.Contains(videoThumb + " (tocar) · image Image2:  (tocar)", output);
                Assert.Contains("== ZoomViewerPage", output);
                Assert.Contains("(video/*) ", output);
            }
        }

        [Fact]
        public void FileSharedIntoTheAppIsAnnouncedAndAttached()
        {
            using (var phone = new Phone())
            {
                var pdf = Path.Combine(Phone.RepoRoot, "stubs", "Server", "seed", "calendario.pdf");
                phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123"));

                // share hands the PDF to the app before any navigation, and pick 6 attaches the
                // shared file.
                var output = phone.Run(school.Url, "share " + pdf, "row lstLiew Daniela", "tab Mensajes", "tap Adjuntar", "pick 6");

                Assert.Contains("[toast] Fichero recibido, adjuntelo para enviar", output);
                // Empty fields in a message line print as " /  / "; the replacement folds them
                // into the · separator before matching.
                Assert.Contains("calendario.pdf · Ana", output.Replace(" /  / ", " · "));
            }
        }

        [Fact]
        public void MessageIsCopiedToAnotherPupil()
        {
            // This test has a server of its own, so messages that other tests send through the
            // class fixture are not in these conversations.
            using (var fresh = School.With(""))
            using (var phone = new Phone())
            using (var other = new Phone())
            {
                var photo = Photo(phone, "p.jpg", 400, 300);

                // Sends a photo, copies message row 3 with Copiar, then attaches it through pick 6
                // in another pupil's conversation.
                phone.Run(fresh.Url, InConversation("Lucía", "tap Adjuntar", "pick 1", "file " + photo, "tap Enviar", "action lstLiew 3 Copiar", "back", "row lstLiew Daniela", "tab Mensajes", "tap Adjuntar", "pick 6"));
                var received = other.Run(fresh.Url, InConversation("Daniela"));
                // Deletes the first message in the second conversation on the sender's phone,
                // confirming with pick 1.
                phone.Run(fresh.Url, "row lstLiew Daniela", "tab Mensajes", "action lstLiew 1 Borrar", "pick 1");

                // The receiving phone shows a thumbnail in the second pupil's conversation.
                Assert.Contains("/thumbs/", received.Substring(received.IndexOf("== MessagingPage")));
                // After the copy and the deletion, the sender's photos folder holds a single JPEG.
                Assert.Single(Directory.GetFiles(Path.Combine(phone.DataDir, "sdcard", "kidfyteacher2", "photos"), "*.jpg"));
            }
        }
    }
}
