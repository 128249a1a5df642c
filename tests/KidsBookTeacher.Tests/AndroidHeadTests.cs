using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using Dortatro.Droid;
using SkiaSharp;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>
    /// xUnit builds one School for the whole class and hands it to each test, so every phone here
    /// talks to the same server and writes to the same server log.
    /// </summary>
    public class AndroidHeadTests : IClassFixture<School>
    {
        readonly School school;

        public AndroidHeadTests(School school)
        {
            this.school = school;
        }

        [Fact]
        public void StartTakesTheVersionFromThePackageAndTheDeviceFromTheBuild()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123"));

                Assert.Contains("label: 5.0.1\n", output);
                // The device line is read from the School's log, so this checks what the head sent
                // to the server rather than what the phone showed.
                Assert.Contains("dispositivo standin-AndroidStandIn-10 (SO 2), versión 1", school.Log);
            }
        }

        [Fact]
        public void OnlyWhatTheManifestDeclaresIsSharedIntoTheApp()
        {
            using (var phone = new Phone())
            {
                // Directory.CreateDirectory returns the folder even when it already exists, so the
                // file can be written on a new phone before any run.
                var text = Path.Combine(Directory.CreateDirectory(phone.DataDir).FullName, "notas.txt");
                File.WriteAllText(text, "hola");

                var output = phone.Run(school.Url, "share " + text, "share-text hola");

                // A shared file goes out as application/octet-stream and must be refused, while
                // plain text must not be. The two asserts check each side of the declared filters.
                Assert.Contains("[intent] ninguna actividad de la app acepta android.intent.action.SEND application/octet-stream", output);
                Assert.DoesNotContain("acepta android.intent.action.SEND text/plain", output);
            }
        }

        [Fact]
        public void TappedNoticeReachesThePushPlugin()
        {
            using (var phone = new Phone())
            using (var app = phone.Open(school.Url))
            {
                // app.Send takes a touch and the text expected after it; here that text is the
                // touch's own echo.
                foreach (var touch in Phone.FirstSignIn("ana.pinos", "ana123")) app.Send(touch, "> " + touch);
                app.Shows("Daniela Romero Díaz · Biberón de 210 ml a las 11:00\n");
                using (var http = new HttpClient())
                {
                    // Wait blocks until the POST for student 3 completes, so the message is on the
                    // server before the notice below is sent.
                    http.PostAsync(school.Url + "/family/messages", new StringContent("{\"S\":3,\"C\":\"Mañana llega tarde\"}", Encoding.UTF8, "application/json")).Wait();
                }

                // The notice for the same student must bring back that student's row with "●"
                // appended.
                app.Send("notice studentid=3", "Daniela Romero Díaz · Biberón de 210 ml a las 11:00 · ●");
            }
        }

        [Fact]
        public void CancelledGalleryPickSendsNothingAndFoldersKeepMediaOutOfTheGallery()
        {
            using (var phone = new Phone())
            {
                var photo = Path.Combine(Phone.RepoRoot, "stubs", "Server", "seed", "lucia.jpg");

                var output = phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123").Concat(new[] { "row lstLiew Lucía", "tab Mensajes", "tap Adjuntar", "pick 1", "cancel", "tap Adjuntar", "pick 5", "cancel", "tap Adjuntar", "pick 1", "file " + photo, "tap Enviar" }).ToArray());

                // Splitting on "> tap Enviar" keeps only the output before sending. Splitting that
                // on the page heading gives two parts only if PhotoConfirmationPage showed exactly
                // once, for the picked file and never for the cancelled picks.
                Assert.Equal(2, output.Split("> tap Enviar")[0].Split("== PhotoConfirmationPage").Length);
                Assert.Equal(2, output.Split('\n').Count(l => l.StartsWith("> cancel")));
                // Photos go to a visible sdcard folder without .nomedia, while thumbs and temp
                // under Documents get .nomedia so the Android gallery leaves them out.
                Assert.True(Directory.Exists(Path.Combine(phone.DataDir, "sdcard", "kidfyteacher2", "photos")));
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "Documents", "thumbs", ".nomedia")));
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "Documents", "temp", ".nomedia")));
                Assert.False(File.Exists(Path.Combine(phone.DataDir, "sdcard", "kidfyteacher2", "photos", ".nomedia")));
            }
        }

        /// <summary>The test clip, its header saying it lasts length x 256 + 111 ms (0x2F: 12 s, 0xFF: 65 s).</summary>
        static string Clip(Phone phone, byte length)
        {
            var bytes = File.ReadAllBytes(Path.Combine(System.AppContext.BaseDirectory, "clip.mp4"));
            // Latin-1 maps each byte to one char, so the string index of "mvhd" is also its byte
            // offset and the length byte can be patched in place.
            bytes[Encoding.Latin1.GetString(bytes).IndexOf("mvhd") + 22] = length;
            // The file is named after the byte, so 0x2F gives "47.mp4" and 0xFF gives "255.mp4",
            // keeping the two clips apart.
            var file = Path.Combine(Directory.CreateDirectory(phone.DataDir).FullName, length + ".mp4");
            File.WriteAllBytes(file, bytes);
            return file;
        }

        [Fact]
        public void AudioPlaysNothingBeforeARecordingAndOneClipAtATime()
        {
            using (var phone = new Phone())
            {
                // The first Grabar is cancelled and Reproducir comes before any recording. Then a
                // 12 s clip is recorded and played. After going back, a 65 s clip is recorded, and
                // it is still playing when Parar follows the 12 s wait.
                var output = phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123").Concat(new[] { "row lstLiew Lucía", "tab Mensajes", "tap Adjuntar", "pick 4", "tap Grabar", "cancel", "tap Parar", "wait 1500", "tap Reproducir", "tap Parar",
                    "tap Grabar", "file " + Clip(phone, 0x2F), "tap Parar", "wait 1500", "tap Reproducir", "back", "tap Adjuntar", "pick 4", "tap Grabar", "file " + Clip(phone, 0xFF), "tap Parar", "wait 1500", "tap Reproducir", "wait 12000", "tap Parar" }).ToArray());

                // No step may be refused with "[no se puede]", and the last Parar must stop
                // playback of record.mp3.
                Assert.DoesNotContain("[no se puede]", output);
                Assert.Contains("[reproducción detenida] record.mp3", output);
            }
        }

        /// <summary>
        /// Exposes MainActivity's protected OnNewIntent so a test can hand it an intent directly.
        /// </summary>
        class Share : KidsBookTeacher.Droid.MainActivity
        {
            public void Receive(Android.Content.Intent intent) => OnNewIntent(intent);
        }

        [Fact]
        public void ShareWithAnEmptyExtraBringsItsFile()
        {
            var share = new Share();
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(share, null);
            // The subject extra is present but null; the share must still yield the stream's file
            // name.
            share.Receive(new Android.Content.Intent(Android.Content.Intent.ActionSend).PutExtra(Android.Content.Intent.ExtraStream, Android.Content.ContentResolver.Publish("informe.pdf")).PutExtra("android.intent.extra.SUBJECT", (string)null));

            Assert.Equal("informe.pdf", App.SharedPickedFile.Filename);
        }

        /// <summary>
        /// Passes only if clearing the element throws nothing; the activity subclass serves as the
        /// renderer's context.
        /// </summary>
        [Fact]
        public void VideoRecorderRendererLetsGoOfItsElement() => new KidsBookTeacher.Droid.VideoRecorderRenderer(new Share()).SetElement(null);

        [Fact]
        public void FocusableEffectIsFoundByItsName()
        {
            Xamarin.Forms.Forms.Init(null, null);

            // The name is a resolution group and an effect name joined by a dot, the form
            // Effect.Resolve looks up.
            Assert.Equal("FocusableEffect", Xamarin.Forms.Effect.Resolve("Dortatro.FocusableEffect").GetType().Name);
        }
    }

    public class RendererTests
    {
        /// <summary>The app's activity showing a page of its own.</summary>
        class Screen : KidsBookTeacher.Droid.MainActivity
        {
            public Screen(Xamarin.Forms.Page page)
            {
                // Forms.Init with this activity must come before LoadApplication, which builds the
                // page's renderers in this activity.
                Xamarin.Forms.Forms.Init(this, null);
                LoadApplication(new Xamarin.Forms.Application { MainPage = page });
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task EditorsWebViewsAndNavigationGetTheHeadsRenderers()
        {
            var editor = new Xamarin.Forms.Editor();
            var web = new Xamarin.Forms.WebView();
            var navigation = new Xamarin.Forms.NavigationPage(new Xamarin.Forms.ContentPage { Content = new Xamarin.Forms.StackLayout { Children = { editor, web } } });
            var log = new System.Collections.Generic.List<string>();
            global::Phone.Screen.Output = log.Add;
            new Screen(navigation);
            // Both calls ask for animation, yet the expected log says "sin animación", so the flag
            // reaching the renderer must be false.
            await navigation.PushAsync(new Xamarin.Forms.ContentPage(), true);
            await navigation.PopAsync(true);

            // Each renderer is read back from the element's RendererProperty. The editor's Done
            // action and the web view's zoom settings must come from the head's renderers, since
            // the renderer bases set neither.
            Assert.Equal(Android.Views.InputMethods.ImeAction.Done, ((Xamarin.Forms.Platform.Android.EditorRenderer)editor.GetValue(Xamarin.Forms.Platform.Android.Platform.RendererProperty)).Control.ImeOptions);
            var settings = ((Xamarin.Forms.Platform.Android.WebViewRenderer)web.GetValue(Xamarin.Forms.Platform.Android.Platform.RendererProperty)).Control.Settings;
            Assert.True(settings.BuiltInZoomControls && !settings.DisplayZoomControls);
            Assert.Equal(new[] { "[transición] entra ContentPage, sin animación", "[transición] sale ContentPage, sin animación" }, log);
        }
    }

    public class ImageResizerTests : System.IDisposable
    {
        /// <summary>
        /// A fresh folder per test, since xUnit creates a new instance of the class for each test;
        /// Dispose deletes it with everything in it.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kidsbook-resize-" + System.Guid.NewGuid().ToString("N"))).FullName;

        /// <summary>A JPEG of that size, left half red, with the EXIF orientation when one is given.</summary>
        string Jpeg(string name, int width, int height, int orientation = 0)
        {
            byte[] jpeg;
            using (var bitmap = new SKBitmap(width, height))
            {
                using (var canvas = new SKCanvas(bitmap))
                {
                    canvas.Clear(SKColors.Blue);
                    canvas.DrawRect(0, 0, width / 2, height, new SKPaint { Color = SKColors.Red });
                }
                jpeg = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray();
            }
            if (orientation > 0)
            {
                // An APP1 Exif segment with one tag, Orientation (0x0112), right after SOI.
                var tiff = new byte[] { 0x4D, 0x4D, 0, 0x2A, 0, 0, 0, 8, 0, 1, 0x01, 0x12, 0, 3, 0, 0, 0, 1, 0, (byte)orientation, 0, 0, 0, 0, 0, 0 };
                var exif = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff).ToArray();
                // The segment length counts its own two bytes plus the 32-byte Exif body (6 for
                // the header, 26 for the TIFF part). So 34 is written, high byte first.
                var app1 = new byte[] { 0xFF, 0xE1, (byte)((exif.Length + 2) >> 8), (byte)(exif.Length + 2) }.Concat(exif);
                // The first two bytes are the SOI marker, so the new segment goes right after them
                // and before the encoder's own segments.
                jpeg = jpeg.Take(2).Concat(app1).Concat(jpeg.Skip(2)).ToArray();
            }
            var file = Path.Combine(dir, name);
            File.WriteAllBytes(file, jpeg);
            return file;
        }

        static SKBitmap Read(string file) => SKBitmap.Decode(file);

        [Fact]
        public void ScalesDownToTheLimitsKeepsNearFitsAndTurnsByTheExifOrientation()
        {
            var resizer = new ImageResizer_Android();

            // 3200x2400 is halved to 1600x1200 to fit 1600x1600. 1700x1275, only a little over, is
            // written at its own size. Orientation 6 turns 400x300 clockwise to 300x400.
            Assert.True(resizer.ResizeImage(Jpeg("big.jpg", 3200, 2400), Path.Combine(dir, "a.jpg"), 1600, 1600, 80, false));
            Assert.True(resizer.ResizeImage(Jpeg("near.jpg", 1700, 1275), Path.Combine(dir, "b.jpg"), 1600, 1600, 80, false));
            Assert.True(resizer.ResizeImage(Jpeg("turned.jpg", 400, 300, orientation: 6), Path.Combine(dir, "c.jpg"), 1600, 1600, 80, false));

            using (var a = Read(Path.Combine(dir, "a.jpg"))) Assert.Equal(new SKSizeI(1600, 1200), a.Info.Size);
            using (var b = Read(Path.Combine(dir, "b.jpg"))) Assert.Equal(new SKSizeI(1700, 1275), b.Info.Size);
            using (var c = Read(Path.Combine(dir, "c.jpg")))
            {
                Assert.Equal(new SKSizeI(300, 400), c.Info.Size);
                Assert.True(c.GetPixel(150, 20).Red > 200 && c.GetPixel(150, 380).Blue > 200, "turned clockwise: the left half is on top");
            }
        }

        [Fact]
        public void RefusesAnExistingTargetOrAMissingSource()
        {
            var resizer = new ImageResizer_Android();
            var target = Path.Combine(dir, "target.jpg");
            File.WriteAllText(target, "kept");

            // An existing target is refused rather than overwritten, and a missing source yields
            // false rather than an exception; the asserts below confirm neither call wrote a file.
            Assert.False(resizer.ResizeImage(Jpeg("src.jpg", 100, 100), target, 50, 50, 80, false));
            Assert.False(resizer.ResizeImage(Path.Combine(dir, "missing.jpg"), Path.Combine(dir, "new.jpg"), 50, 50, 80, false));
            Assert.Equal("kept", File.ReadAllText(target));
            Assert.False(File.Exists(Path.Combine(dir, "new.jpg")));
        }

        /// <summary>
        /// Runs after each test and removes the folder recursively, inputs and outputs alike.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);
    }
}
