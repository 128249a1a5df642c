/*
 * These tests drive the teacher app's sign-in flows end to end: each test builds a fresh Phone,
 * feeds `Run` a server address and a script of touch commands, and asserts on the text transcript
 * it returns. `SignInTests` share one seeded `School` server across all its tests.
 * `SignInUpdateTests` start their own `School` with command-line flags for admin messages and
 * version checks. Some tests call `Run` twice on the same Phone to show what persists between
 * launches.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>
    /// Through `IClassFixture`, xUnit builds one `School` and passes it to every test in this
    /// class. Each test still creates and disposes its own Phone, so app data never carries over
    /// from one test to another.
    /// </summary>
    public class SignInTests : IClassFixture<School>
    {
        readonly School school;

        public SignInTests(School school)
        {
            this.school = school;
        }

        [Fact]
        public void FirstSignInSyncsTheSchoolAndShowsTheTeachersGroups()
        {
            using (var phone = new Phone())
            {
                // The "menu" command is added after the first-sign-in script so that the
                // transcript also contains the group list checked below.
                var output = phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123").Append("menu").ToArray());

                Assert.Contains("[pestañas] Aula Azul: *Alumnos | Aula", output);
                Assert.Contains("Lucía Martínez Pérez", output);
                Assert.Contains("1) Aula Verde", output);
                // A group that belongs to the school but not to this teacher must not appear in
                // the list.
                Assert.DoesNotContain("Aula Amarilla", output);
                var seed = Path.Combine(Phone.RepoRoot, "stubs", "Server", "seed");
                // Comparing MD5 digests checks that the downloaded profile photo matches the
                // seeded file byte for byte, not just that a file exists.
                Assert.Equal(Md5(Path.Combine(seed, "lucia.jpg")), Md5(Path.Combine(phone.DataDir, "Documents", "profiles", "1.jpg")));
                Assert.True(File.Exists(Path.Combine(phone.DataDir, "Documents", "thumbs", "3.jpg")), "the photo message's thumbnail is downloaded");
            }
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessage()
        {
            using (var phone = new Phone())
            {
                // "pick 1" dismisses the alert. Reaching no `OnBoardingPage` afterwards shows that
                // a failed login leaves the user on the login page.
                var output = phone.Run(school.Url, "type UserEntry ana.pinos", "type PasswordEntry otra", "tap Acceder", "pick 1");

                Assert.Contains("[alert] Usuario o contraseña incorrectos", output);
                Assert.DoesNotContain("OnBoardingPage", output);
            }
        }

        [Fact]
        public void SchoolWithoutActiveGroupsStaysOnTheLoginPage()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, "type UserEntry luis.olivo", "type PasswordEntry luis123", "tap Acceder", "pick 1", "pick 1", "tap Acceder");

                // Only the transcript after the last "tap Acceder" is searched. This proves the
                // message appears again on the second attempt and is not left over from the first.
                Assert.Contains("El centro no tiene aulas o todas las aulas están inactivas", output.Substring(output.LastIndexOf("> tap Acceder")));
                Assert.DoesNotContain("OnBoardingPage", output);
                Assert.DoesNotContain("[la app se ha detenido]", output);
            }
        }

        [Fact]
        public void RegisteringDeviceGoesToTeacherSelection()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, "type UserEntry tablet.pinos", "type PasswordEntry tablet123", "tap Acceder", "pick 1");

                Assert.Contains("== TeacherSelPage: Selección de profesor ==", output);
                Assert.Contains("Dispositivo tablet.pinos", output);
            }
        }

        [Fact]
        public void StoredTeacherSignsInByItself()
        {
            using (var phone = new Phone())
            {
                phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123"));

                // A run with no commands reuses the same data directory, so the credentials stored
                // by the first run must be enough to open the groups with no confirm dialog.
                var output = phone.Run(school.Url);

                Assert.Contains("[pestañas] Aula Azul: *Alumnos | Aula", output);
                Assert.DoesNotContain("[confirm]", output);
            }
        }

        [Fact]
        public void PasswordIsAskedWhenItIsNotRemembered()
        {
            using (var phone = new Phone())
            {
                phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123", remember: false));

                // The user name is already filled in from the first run. Only the password has to
                // be typed, because `remember: false` did not store it.
                var output = phone.Run(school.Url, "type PasswordEntry ana123", "tap Acceder");

                Assert.Contains("label LabelEntry: ana.pinos", output);
                Assert.Contains("[pestañas] Aula Azul: *Alumnos | Aula", output);
            }
        }

        [Fact]
        public void TeacherOfTheOlderDatabaseIsOffered()
        {
            using (var phone = new Phone())
            {
                Directory.CreateDirectory(Path.Combine(phone.DataDir, "Documents"));
                // An older database file is seeded with one teacher and a blank password. The app
                // must pick up the user name from it when it has no current data.
                using (var old = new SQLite.SQLiteConnection(Path.Combine(phone.DataDir, "Documents", "dortatro4.db3")))
                {
                    old.Execute("CREATE TABLE Teacher (Username TEXT, Password TEXT)");
                    old.Execute("INSERT INTO Teacher VALUES (?, ?)", "ana.pinos", "");
                }

                var output = phone.Run(school.Url, "type PasswordEntry ana123", "tap Acceder", "pick 1");

                Assert.Contains("label LabelEntry: ana.pinos", output);
                Assert.Contains("== OnBoardingPage", output);
            }
        }

        [Fact]
        public void SignOutBlanksThePasswordAndClosesTheApp()
        {
            using (var phone = new Phone())
            {
                phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123"));

                // Menu row 14 is expected to be sign-out, and "pick 1" confirms the dialog. The
                // following bare run shows the state left behind: a blank password and no groups
                // page.
                var signout = phone.Run(school.Url, "menu", "row ListViewMenu 14", "pick 1");
                var after = phone.Run(school.Url);

                Assert.Contains("¿ Está seguro que quiere cerrar sesión ?", signout);
                Assert.Contains("[app cerrada]", signout);
                Assert.Contains("entry PasswordEntry: «»", after);
                Assert.DoesNotContain("GroupPage", after);
            }
        }

        [Fact]
        public void AnotherSchoolIsAddedAndSwitchedTo()
        {
            using (var phone = new Phone())
            {
                // After the first sign-in, the drop-down adds a second school by typing its name.
                // The final "pick 1" accepts the prompt to sync that school's teacher.
                var touches = Phone.FirstSignIn("ana.pinos", "ana123").Concat(new[] { "menu", "tap ic_arrow_drop_down", "pick 1", "text robles", "pick 1" });

                var output = phone.Run(school.Url, touches.ToArray());

                Assert.Contains("¿ Desea sincronizar el profesor / ana.robles?", output);
                Assert.Contains("[pestañas] Aula Girasoles: *Alumnos | Aula", output);
                Assert.Contains("1) Valeria Moreno Rubio · ●", output);
            }
        }

        [Fact]
        public void AnotherSchoolRefusesABlankOrTheSameSchool()
        {
            using (var phone = new Phone())
            {
                // Two attempts are made: first a blank school name, then the current school's name
                // in upper case. The second checks that the duplicate test ignores letter case.
                var touches = Phone.FirstSignIn("ana.pinos", "ana123").Concat(new[] { "menu", "tap ic_arrow_drop_down", "pick 1", "text", "pick 1", "tap ic_arrow_drop_down", "pick 1", "text PINOS" });

                var output = phone.Run(school.Url, touches.ToArray());

                Assert.Contains("[alert] El usuario no puede estar en blanco", output);
                Assert.Contains("[alert] No se puede registrar dos veces el mismo centro", output);
            }
        }

        /// <summary>
        /// Returns the file's MD5 digest as lowercase hex, two characters per byte, so that two
        /// files can be compared with `Assert.Equal`.
        /// </summary>
        static string Md5(string file)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(file))
            {
                return string.Concat(md5.ComputeHash(stream).Select(b => b.ToString("x2")));
            }
        }
    }

    /// <summary>
    /// This class uses no shared fixture, because each test needs a server started with its own
    /// flags. The `using` block disposes that server when the test ends.
    /// </summary>
    public class SignInUpdateTests
    {
        [Fact]
        public void AdminMessageShowsOnceADay()
        {
            using (var school = School.With("--admin-message 1"))
            using (var phone = new Phone())
            {
                // `SavePassword` is toggled so that the bare second run signs in by itself. That
                // lets the test check whether the admin message is shown again on the same day.
                var first = phone.Run(school.Url, "type UserEntry ana.pinos", "type PasswordEntry ana123", "toggle SavePassword", "tap Acceder", "pick 1", "pick 1");
                var second = phone.Run(school.Url);

                Assert.Contains("[alert] Le recordamos que tiene facturas pendientes de pago", first);
                Assert.Contains("== OnBoardingPage", first);
                Assert.DoesNotContain("facturas pendientes", second);
                Assert.Contains("== OnBoardingPage", second);
            }
        }

        [Fact]
        public void CompulsoryUpdateStopsTheSignInAndOpensTheStore()
        {
            using (var school = School.With("--min-version 2 --latest-version 2"))
            using (var phone = new Phone())
            {
                // With the minimum version raised to 2, sign-in must stop at the update notice and
                // never reach `OnBoardingPage`.
                var output = phone.Run(school.Url, "type UserEntry ana.pinos", "type PasswordEntry ana123", "tap Acceder", "pick 1", "pick 1");

                Assert.Contains("Hay disponible una actualización obligatoria de la aplicación", output);
                Assert.Contains("play.google.com/store/apps/details?id=kidfyteacher.calmefen.com", output);
                Assert.DoesNotContain("OnBoardingPage", output);
            }
        }

        [Fact]
        public void RecommendedUpdateIsAskedOncePerVersion()
        {
            using (var school = School.With("--latest-version 2"))
            using (var phone = new Phone())
            {
                // "pick 2" declines the recommended update. The second run must then not offer
                // that same version again.
                var first = phone.Run(school.Url, "type UserEntry ana.pinos", "type PasswordEntry ana123", "toggle SavePassword", "tap Acceder", "pick 1", "pick 2");
                var second = phone.Run(school.Url);

                Assert.Contains("Hay disponible una nueva actualización de la aplicación", first);
                Assert.Contains("== OnBoardingPage", first);
                Assert.DoesNotContain("nueva actualización", second);
            }
        }
    }
}
