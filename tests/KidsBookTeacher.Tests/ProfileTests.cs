/*
 * Runs the teacher app on a Phone against one shared School server and checks the pupil profile
 * tab by matching the printed screen text. The profile features covered are photo capture, crop
 * and rotation, the camera permission prompt, dialling parents, sharing the pupil's code and PIN,
 * saving notes and per-dish statistics. Every test builds its touch script with Profile: sign-in
 * first, then the pupil row and the profile tab, then the test's own touches. Because the server
 * is shared by the whole class, anything one test saves stays on it for the others. The permission
 * test instead starts a separate server from an edited seed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>
    /// xUnit creates one School for all tests of this class and disposes it after the last one, so
    /// the server process starts only once.
    /// </summary>
    public class ProfileTests : IClassFixture<School>
    {
        readonly School school;

        public ProfileTests(School school)
        {
            this.school = school;
        }

        /// <summary>Ana's first sign-in, the profile tab of the pupil in row N (1 Lucía, 2 Mateo, 3 Daniela), then the touches.</summary>
        static string[] Profile(int row, params string[] touches)
        {
            // The row and tab touches need the pupil list that appears after sign-in, so the
            // sign-in touches must come first; the test's touches are appended last.
            return Phone.FirstSignIn("ana.pinos", "ana123").Concat(new[] { "row lstLiew " + row, "tab Perfil" }).Concat(touches).ToArray();
        }

        [Fact]
        public void PhotoIsTakenCroppedRotatedAndSentAsThePupilsPhoto()
        {
            using (var phone = new Phone())
            using (var other = new Phone())
            {
                // A 1600x1200 shot, red on the left and blue on the right.
                var shot = Path.Combine(Directory.CreateDirectory(phone.DataDir).FullName, "shot.jpg");
                // The two coloured halves make orientation checkable after rotation: turned
                // clockwise, the left (red) half ends up on top and the right (blue) half at the
                // bottom.
                using (var bitmap = new SKBitmap(1600, 1200))
                {
                    using (var canvas = new SKCanvas(bitmap))
                    {
                        canvas.Clear(SKColors.Red);
                        canvas.DrawRect(800, 0, 800, 1200, new SKPaint { Color = SKColors.Blue });
                    }
                    // Encoded as JPEG at quality 90 into the phone's data directory; the "file"
                    // touch below hands this path to the app as the picked picture.
                    File.WriteAllBytes(shot, bitmap.Encode(SKEncodedImageFormat.Jpeg, 90).ToArray());
                }

                // The first pick chooses from the photo menu and the second answers the camera
                // permission prompt; the refused-camera test answers that prompt with 2 instead.
                var output = phone.Run(school.Url, Profile(3, "tap ProfilePhoto", "pick 1", "pick 1", "file " + shot, "tap Rotate", "tap Ok"));

                Assert.Contains("¿Permitir que la aplicación acceda a la cámara?", output);
                // The 1600x1200 shot is shown scaled by 0.64 to 1024x768, and the square crop
                // takes the shorter side, 768.
                Assert.Contains("[imagen 1024x768, recorte 768x768]", output);
                // After Rotate the shown image swaps to 768x1024 while the square crop stays
                // 768x768.
                Assert.Contains("[imagen 768x1024, recorte 768x768]", output);
                // The photo is stored under Documents/profiles as a file named "3".
                var photo = Path.Combine(phone.DataDir, "Documents", "profiles", "3.jpg");
                using (var saved = SKBitmap.Decode(photo))
                {
                    // Whatever the crop size on screen, the stored photo is 300x300.
                    Assert.Equal(new SKSizeI(300, 300), saved.Info.Size);
                    // Samples near the top (y 20) and near the bottom (y 280) of the centre column
                    // to tell which colour ended up where.
                    Assert.True(saved.GetPixel(150, 20).Red > 200 && saved.GetPixel(150, 280).Blue > 200, "turned clockwise: red on top");
                }
                // A second phone with its own empty data directory only signs in, so an identical
                // file there can only have come from the server.
                other.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123"));
                Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(other.DataDir, "Documents", "profiles", "3.jpg")));
            }
        }

        [Fact]
        public void CameraRefusedTakesNoPhoto()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, Profile(3, "tap ProfilePhoto", "pick 1", "pick 2"));

                Assert.Contains("¿Permitir que la aplicación acceda a la cámara?", output);
                // With the camera refused, the "[file] Cámara" line never appears.
                Assert.DoesNotContain("[file] Cámara", output);
            }
        }

        [Fact]
        public void ParentsArePhonedFromTheContactsFolder()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, Profile(1, "tap Contactos", "tap 600111222", "tap 600111333"));

                // The save button is printed disabled while the contacts folder is shown.
                Assert.Contains("[barra] Guardar (desactivado)", output);
                // Each tapped number produces a DIAL intent with a tel: URI, which opens the
                // dialler with the number instead of placing the call.
                Assert.Contains("[intent] android.intent.action.DIAL tel:600111222", output);
                Assert.Contains("[intent] android.intent.action.DIAL tel:600111333", output);
            }
        }

        [Fact]
        public void KidCodeIsShownAndShared()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, Profile(1, "tap Kidcode", "tap share"));

                // Captures the 8-character code and the 4-digit PIN from the shared text; the two
                // spaces before the slash must match the output exactly.
                var shared = Regex.Match(output, @"\[compartir\] Kidcode Lucía Martínez Pérez: Kidcode (\w{8})  / PIN (\d{4})");
                Assert.True(shared.Success, output);
                // The screen must show the same code and PIN as the shared text, each followed by
                // its label.
                Assert.Contains("label: " + shared.Groups[1] + "\nlabel: KidCode\nlabel: " + shared.Groups[2] + "\nlabel: PIN", output);
            }
        }

        [Fact]
        public void NotesAreSavedOnThePupil()
        {
            using (var phone = new Phone())
            using (var other = new Phone())
            {
                // After saving, the script goes back and opens another pupil's profile, so the
                // check below can see that pupil's own seeded note rather than the text just
                // typed.
                var output = phone.Run(school.Url, Profile(2, "type TeacherNotes Come sin gluten", "type Comments La recoge su padre", "tap Guardar", "back", "row lstLiew Daniela", "tab Perfil"));
                // A fresh phone loads the profile from the server, proving both notes were sent
                // and not only kept on the first phone.
                var after = other.Run(school.Url, Profile(2));

                Assert.Contains("Mateo Sánchez López · Come sin gluten", output);
                // Only the output from the last "> tab Perfil" on is searched, that is, the other
                // pupil's profile.
                Assert.Contains("editor TeacherNotes: «Biberón de 210 ml a las 11:00»", output.Substring(output.LastIndexOf("> tab Perfil")));
                Assert.Contains("editor TeacherNotes: «Come sin gluten»\nlabel: Comentarios\neditor Comments: «La recoge su padre»", after);
            }
        }

        [Fact]
        public void NotesAreNotSavedWithoutEditStudent()
        {
            // The seed with Ana's permissions 14 made 10: no EditStudent.
            var server = Path.GetDirectoryName(Phone.Built("Server"));
            var seed = Path.Combine(Path.GetTempPath(), "seed-" + Guid.NewGuid().ToString("N") + ".json");
            // Copies the seed to a unique temp file with the permission value changed. Relative
            // "seed/" paths are rewritten to absolute ones under the server directory, since the
            // copy no longer lives next to them.
            File.WriteAllText(seed, File.ReadAllText(Path.Combine(server, "seed.json")).Replace("\"P\": 14", "\"P\": 10").Replace("\"seed/", "\"" + server + "/seed/"));
            // School.With passes the extra "--data" argument on the server's command line; this
            // server is separate from the class fixture.
            using (var school = School.With("--data " + seed))
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, Profile(1, "type TeacherNotes Otra nota", "tap Guardar", "back"));

                // The disabled save button is printed right before the photo area on the profile
                // page.
                Assert.Contains("[barra] Guardar (desactivado)\narea ProfilePhoto", output);
                Assert.Contains("[no se puede] Guardar está desactivado", output);
                // Back in the list, the row still carries the seeded note, so the typed text was
                // never stored.
                Assert.Contains("Lucía Martínez Pérez · Alergia a la proteína de leche de vaca", output.Substring(output.LastIndexOf("> back")));
            }
            File.Delete(seed);
        }

        [Fact]
        public void StatisticsShowWhatWasEatenPerDish()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, Profile(1, "tap Estadísticas", "tap Segundo"));

                // Lucía's seed reports: first dish 4 and 3, second dish 5 and 4, one absence.
                var first = output.Substring(output.IndexOf("== StatisticsPage"));
                // The first slice starts at the first statistics page and runs to the end of the
                // output; the second starts where the "Segundo" view was printed.
                var second = output.Substring(output.LastIndexOf("== StatisticsPage"));
                // Three reports in all: the two with dishes plus the absence.
                Assert.Contains("label: 3\nlabel: Informes", first);
                Assert.Contains("label: 0\nlabel: Poco\nlabel: 1\nlabel: Bastante\nlabel: 1\nlabel: Todo\nlabel: 0\nlabel: Repite\nlabel: 1\nlabel: Ausencias", first);
                Assert.Contains("label: 0\nlabel: Poco\nlabel: 0\nlabel: Bastante\nlabel: 1\nlabel: Todo\nlabel: 1\nlabel: Repite\nlabel: 1\nlabel: Ausencias", second);
            }
        }
    }
}
