/*
 * Drives the teacher app's main screen end to end: each test starts a stub school server and an
 * emulated phone, feeds the phone a script of touches, and checks the printed screen text, the
 * files the phone wrote and what the server then holds. After cuts the printed output down to what
 * followed one touch. Status, Document and Api read or change the server through its HTTP API as a
 * second teacher. A phone keeps its sign-in in its data folder, so a later Run on the same phone
 * can skip the sign-in touches. Seeded needs the phone first because the edited seed is written
 * into that phone's folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>The main screen: side menu, pupils, classroom and documents. Each test has its own school, as most change it.</summary>
    public class MainScreenTests
    {
        /// <summary>
        /// Puts the first-run sign-in touches for the test teacher in front of the given touches,
        /// so every script reaches the main screen before its own steps.
        /// </summary>
        static string[] SignedIn(params string[] touches) => Phone.FirstSignIn("ana.pinos", "ana123").Concat(touches).ToArray();

        [Fact]
        public void MenuSwitchesGroupAndTagAndThePupilsFollow()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // The menu is opened again before each row touch, because a row touch closes it;
                // the classroom tab is touched last, while the tag chosen at row 4 is still
                // active.
                var output = phone.Run(school.Url, SignedIn("menu", "row ListViewMenu 1", "menu", "row ListViewMenu 4", "tab Aula"));

                // After returns only the text printed between one touch and the next, so each
                // assertion sees just the screen that touch produced; the group and the tag must
                // list different pupils.
                var group = After(output, "row ListViewMenu 1");
                Assert.Contains("[pestañas] Aula Verde", group);
                Assert.Contains("Hugo Torres Molina", group);
                Assert.DoesNotContain("Lucía", group);
                var tag = After(output, "row ListViewMenu 4");
                Assert.Contains("[pestañas] Autobús", tag);
                Assert.Contains("Mateo Sánchez López", tag);
                Assert.DoesNotContain("Hugo", tag);
                Assert.Contains("label: No disponible para aulas virtuales", After(output, "tab Aula"));
            }
        }

        [Fact]
        public void MenuItemsReachTheirPages()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // Each page is left with back, so the next menu touch starts from the main screen;
                // the last row opens a mail link whose subject carries a tag.
                var output = phone.Run(school.Url, SignedIn("menu", "row ListViewMenu 6", "back", "menu", "row ListViewMenu 7", "back",
                    "menu", "row ListViewMenu 10", "back", "menu", "row ListViewMenu 11"));

                Assert.Contains("== HomePage: Eventos ==", output);
                Assert.Contains("== FoodCalendarPage: Menú comida ==", output);
                Assert.Contains("== SettingsPage: Ajustes ==", output);
                Assert.Contains("mailto:contacto@soporte.example?subject=Ayuda o Sugerencia [T1]", output);
                // With the unchanged seed the menu offers no time register, unlike the edited seed
                // in the next test.
                Assert.DoesNotContain("Registro horario", output);
            }
        }

        [Fact]
        public void MenuKeepsToTheTeachersGroupsOffersTheTimeRegisterWhenAllowedAndSaysWhenNoDocuments()
        {
            // The phone is created before the server because Seeded writes the edited seed into
            // the phone's data folder; disposal runs in reverse, so the server stops first.
            using (var phone = new Phone())
            using (var school = Seeded(phone, seed =>
            {
                // These edits are made before the server starts: a teacher-to-group entry, flags
                // on the first school and teacher, and removal of the first school document; the
                // reduced group list, the no-documents alert and the time-register page all depend
                // on them.
                seed["TeacherGroups"]["1"] = "1";
                seed["Schools"][0]["TT"] = true;
                seed["Teachers"][0]["RT"] = 1;
                seed["Teachers"][0]["P"] = 30;
                seed["Documents"].AsArray().RemoveAt(0);
            }))
            {
                var output = phone.Run(school.Url, SignedIn("menu", "row ListViewMenu 7", "pick 1", "menu", "row ListViewMenu 9"));

                Assert.DoesNotContain("Aula Verde", output);
                Assert.Contains("[alert] El centro no ha publicado ningún documento", output);
                Assert.Contains("== RegisterTimesPage: Registro horario ==", After(output, "row ListViewMenu 9"));
            }
        }

        [Fact]
        public void AboutAndLegalPagesOpenTheirLinks()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                var touches = SignedIn("menu", "row ListViewMenu 12", "tap Términos y Condiciones", "tap Política de Privacidad", "tap Aceptar").ToList();
                // Inserts two taps just before the terms toggle in FirstSignIn's script, so the
                // legal links are opened from the sign-in screen; if that toggle were missing,
                // IndexOf would return -1 and InsertRange would throw.
                touches.InsertRange(touches.IndexOf("toggle TermsOfService"), new[] { "tap Ver Términos y Condiciones", "tap Ver Política de Privacidad" });

                var output = phone.Run(school.Url, touches.ToArray());

                // The sign-in screen's links and the About page's links must both reach the phone
                // as view intents; the two pairs point to different hosts.
                Assert.Contains("[intent] android.intent.action.VIEW http://www.legal-docs.example/TermsOfService.aspx", output);
                Assert.Contains("[intent] android.intent.action.VIEW http://www.legal-docs.example/Privacy.aspx", output);
                Assert.Contains("== AboutPage ==", output);
                Assert.Contains("[intent] android.intent.action.VIEW http://www.kidsapp.example/TermsOfService.aspx", output);
                Assert.Contains("[intent] android.intent.action.VIEW http://www.kidsapp.example/Privacy.aspx", output);
                Assert.Contains("== GroupPage: Alumnos ==", After(output, "tap Aceptar"));
            }
        }

        [Fact]
        public void PupilsAreInSectionsSelectedAllOrNoneAndOpened()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // The script enters selection mode, clears all, selects all, leaves selection mode
                // and opens the second row; the switch text after each bulk touch shows each
                // pupil's selected state.
                var output = phone.Run(school.Url, SignedIn("tap ic_check", "tap Desmarcar todos", "tap Marcar todos", "tap ic_cancel", "row lstLiew 2"));

                // Pupils are grouped under their initial letter, and the numbering runs on across
                // sections: section L holds row 1 and section M holds row 2.
                Assert.Contains("[L]\n  1) Lucía Martínez Pérez", output);
                Assert.Contains("[M]\n  2) Mateo Sánchez López", output);
                Assert.Contains("Lucía Martínez Pérez · Alergia a la proteína de leche de vaca · ● · switch: no", After(output, "tap Desmarcar todos"));
                Assert.Contains("Lucía Martínez Pérez · Alergia a la proteína de leche de vaca · ● · switch: sí", After(output, "tap Marcar todos"));
                Assert.Contains("[pestañas] Mateo Sánchez López", After(output, "row lstLiew 2"));
            }
        }

        [Fact]
        public void PullToRefreshDownloadsReportsAndTheFilterHidesAbsentPupils()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // This Run only signs in and leaves the session in the phone's data folder, so the
                // launcher started next skips sign-in.
                phone.Run(school.Url, Phone.FirstSignIn("ana.pinos", "ana123"));
                // Starting the launcher by hand lets the test wait for the first screen, change
                // the server and only then send touches on standard input.
                var info = new ProcessStartInfo("dotnet", "\"" + Phone.Built("Launcher") + "\" --data \"" + phone.DataDir + "\" --server " + school.Url)
                {
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true
                };
                using (var launcher = Process.Start(info))
                {
                    string line, output = "";
                    while (!(line = launcher.StandardOutput.ReadLine()).StartsWith("[pestañas]")) output += line + "\n";
                    // Another teacher's device reports the pupil absent today once the app has synced.
                    Api(school, "POST", "/api/reports", "[{\"S\":3,\"D\":\"" + DateTime.Today.ToString("yyyy-MM-dd") + " 00:00:00\",\"TM\":600,\"V\":\"100000000000000000000000000000\"}]");
                    // Touches are written as newline-separated commands: refresh the list, open
                    // the absence filter, then choose its second option.
                    launcher.StandardInput.Write("refresh GroupListView\ntap ic_calendar_cross\npick 2\n");
                    // Closing standard input ends the script; ReadToEnd then collects everything
                    // the process prints until it closes its output.
                    launcher.StandardInput.Close();
                    output += line + "\n" + launcher.StandardOutput.ReadToEnd();
                    launcher.WaitForExit();

                    // Before the refresh the reported pupil is still listed. After it the default
                    // filter hides that pupil, and option 2, all pupils, shows the pupil again.
                    Assert.Contains("Daniela Romero Díaz", output.Substring(0, output.IndexOf("> refresh")));
                    var refreshed = After(output, "refresh GroupListView");
                    Assert.Contains("Mateo Sánchez López", refreshed);
                    Assert.DoesNotContain("Daniela", refreshed);
                    Assert.Contains("2) Todos los alumnos del aula", output);
                    Assert.Contains("Daniela Romero Díaz", After(output, "pick 2"));
                }
            }
        }

        [Fact]
        public void ClassroomActivityIsSavedAndCleared()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // The editor first shows the group's stored activity, then the typed text is
                // saved, and the server's group 1 record must hold it.
                var saved = phone.Run(school.Url, SignedIn("tab Aula", "type ActivityEditor Hoy cantamos", "tap Guardar"));
                var activity = (string)Status(school)["G"].AsArray().First(g => (int)g["I"] == 1)["A"];
                // This second Run reuses the stored session and needs no sign-in touches; Borrar
                // empties both the editor and the server's field.
                var cleared = phone.Run(school.Url, "tab Aula", "tap Borrar");

                Assert.Contains("editor ActivityEditor: «Hoy pintamos con las manos»", saved);
                Assert.Equal("Hoy cantamos", activity);
                Assert.Contains("editor ActivityEditor: «Hoy cantamos»", After(cleared, "tab Aula"));
                Assert.Contains("editor ActivityEditor: «»", After(cleared, "tap Borrar"));
                Assert.Equal("", (string)Status(school)["G"].AsArray().First(g => (int)g["I"] == 1)["A"]);
            }
        }

        [Fact]
        public void ClassroomDocumentsAreOpenedRenamedAndDeleted()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // Segment 1 switches the classroom tab to its document list. Row 1 opens the link
                // in the browser, and a rename containing a slash is stored with a hyphen:
                // Canciones/bailes becomes Canciones-bailes on screen and on the server.
                var renamed = phone.Run(school.Url, SignedIn("tab Aula", "select SegmentedButtons 1", "row lstLiewDocuments 1",
                    "action lstLiewDocuments 1 Renombrar", "text Canciones/bailes"));
                var name = (string)Document(school, 2)["N"];
                // Deleting asks for confirmation, which pick 1 gives.
                var deleted = phone.Run(school.Url, "tab Aula", "select SegmentedButtons 1", "action lstLiewDocuments 1 Eliminar", "pick 1");

                Assert.Contains("[navegador] https://www.youtube.com/results?search_query=canciones+infantiles", renamed);
                Assert.Contains("1) Canciones-bailes", After(renamed, "text Canciones/bailes"));
                Assert.Equal("Canciones-bailes", name);
                Assert.Contains("¿Está seguro que quiere eliminar el elemento?", deleted);
                Assert.Contains("label: No hay elementos", After(deleted, "pick 1"));
                // The server still returns the deleted document, with Z set to true, so Document
                // still finds ID 2.
                Assert.True((bool)Document(school, 2)["Z"]);
            }
        }

        [Fact]
        public void FloatingButtonAddsTheClipboardLinkNamedAfterItsPage()
        {
            // The local page supplies the title that the app uses to name the added link.
            using (var school = new School())
            using (var phone = new Phone())
            using (var page = WebPage("<html><head><title>Cuentos/para dormir</title></head><body></body></html>", out string url))
            {
                // share-text puts the URL where the floating button reads it, so the prompt comes
                // prefilled and pick 1 accepts it.
                var output = phone.Run(school.Url, SignedIn("share-text " + url, "tab Aula", "select SegmentedButtons 1", "tap FAB", "pick 1"));

                Assert.Contains("[prompt] Dirección web video: (Teclee la direccion web del video) «" + url + "»", output);
                // The slash in the page title becomes a hyphen: Cuentos/para dormir is listed as
                // Cuentos-para dormir.
                Assert.Contains("1) Cuentos-para dormir", After(output, "pick 1"));
                // The new document is the last one in the server's list, named from the page
                // title, pointing to the URL and attached to group 1.
                var added = Status(school)["DC"].AsArray().Last();
                Assert.Equal("Cuentos-para dormir", (string)added["N"]);
                Assert.Equal(url, (string)added["C"]);
                Assert.Equal(1, (int)added["G"]);
            }
        }

        [Fact]
        public void FloatingButtonLeavesOtherTextOutAndRefusesABadAddress()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // Text that is not a URL is not offered in the prompt. The typed address points at
                // port 1 on the loopback, where nothing answers, so the app shows an alert.
                var output = phone.Run(school.Url, SignedIn("share-text hola", "tab Aula", "select SegmentedButtons 1", "tap FAB", "text http://127.0.0.1:1/nada"));

                Assert.Contains("[prompt] Dirección web video: (Teclee la direccion web del video) «»", output);
                Assert.Contains("[alert] URL incorrecta o no hay conexión a internet", output);
                // The document count stays at the two the fresh school holds, so nothing was
                // stored.
                Assert.Equal(2, Status(school)["DC"].AsArray().Count);
            }
        }

        [Fact]
        public void SchoolDocumentIsDownloadedWhenItsHashDiffersAndHandedToThePhone()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // The same three touches are run three times: the first download, an unchanged
                // local file, and a changed local copy.
                var touches = new[] { "menu", "row ListViewMenu 8", "pick 1" };
                var first = phone.Run(school.Url, SignedIn(touches));
                // The place on the phone's emulated storage where the app keeps school document 1.
                var file = Path.Combine(phone.DataDir, "sdcard", "kidfyteacher2", "documents", "1.pdf");
                var hash = Sha1(Path.Combine(Phone.RepoRoot, "stubs", "Server", "seed", "calendario.pdf"));
                var downloaded = Sha1(file);
                // Backdating the file makes a rewrite visible: if the second Run downloaded the
                // file again, its write time would no longer equal the backdated value.
                var old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(file, old);
                var upToDate = phone.Run(school.Url, touches);
                var kept = File.GetLastWriteTimeUtc(file);
                // Overwriting the content changes its SHA-1, so the third Run must download again
                // and restore the seed's bytes.
                File.WriteAllText(file, "otro");
                phone.Run(school.Url, touches);

                Assert.Contains("[actionsheet] Documentos y enlaces\n  1) Calendario escolar", first);
                Assert.Contains("[intent] android.intent.action.VIEW content://", first);
                Assert.Contains("documents/1.pdf (application/pdf)", first);
                Assert.Equal(hash, downloaded);
                Assert.Contains("documents/1.pdf (application/pdf)", upToDate);
                Assert.Equal(old, kept);
                Assert.Equal(hash, Sha1(file));
            }
        }

        [Fact]
        public void SchoolPhotoOpensInTheViewerToShareAndLinkInTheBrowser()
        {
            using (var phone = new Phone())
            using (var school = Seeded(phone, PhotoAndLink))
            {
                // Row 8 lists the school documents. Pick 2 is the photo added by PhotoAndLink; the
                // zoom viewer's share button sends the stored JPEG, the back arrow returns, and
                // pick 3 opens the link in the browser.
                var output = phone.Run(school.Url, SignedIn("menu", "row ListViewMenu 8", "pick 2", "tap sharebtn", "tap ic_arrow_back2.png", "menu", "row ListViewMenu 8", "pick 3"));

                Assert.Contains("== ZoomViewerPage ==", After(output, "pick 2"));
                Assert.Contains("[compartir] Compartir: android.intent.action.SEND (image/jpeg) " + phone.DataDir + "/sdcard/kidfyteacher2/documents/4.jpg", output);
                Assert.Contains("[navegador] https://www.example.com/pinos", After(output, "pick 3"));
            }
        }

        [Fact]
        public void ViewerDoesNotShareWhenTheSchoolIsolatesTeacherMedia()
        {
            // The same extra documents, with the first school's S set to 2.
            using (var phone = new Phone())
            using (var school = Seeded(phone, seed => { PhotoAndLink(seed); seed["Schools"][0]["S"] = 2; }))
            {
                var output = phone.Run(school.Url, SignedIn("menu", "row ListViewMenu 8", "pick 2"));

                Assert.Contains("== ZoomViewerPage ==", After(output, "pick 2"));
                // The viewer opens, but no share button is printed.
                Assert.DoesNotContain("sharebtn", After(output, "pick 2"));
            }
        }

        /// <summary>A school-wide photo (ID 4) and link (ID 5) besides the seed's PDF.</summary>
        static void PhotoAndLink(JsonNode seed)
        {
            // The entries are appended after the seed's documents, so the action sheet lists them
            // second and third; DocumentFiles points ID 4 at a file in the seed folder that Seeded
            // copies.
            seed["Documents"].AsArray().Add(JsonNode.Parse("{\"I\":4,\"S\":1,\"D\":\"today\",\"T\":0,\"N\":\"Dibujo.jpg\",\"Y\":1,\"Z\":false}"));
            seed["Documents"].AsArray().Add(JsonNode.Parse("{\"I\":5,\"S\":1,\"D\":\"today\",\"T\":0,\"N\":\"Web del centro\",\"Y\":6,\"C\":\"https://www.example.com/pinos\",\"Z\":false}"));
            seed["DocumentFiles"]["4"] = "seed/dibujo.jpg";
        }

        /// <summary>A server started from the seed as <paramref name="change"/> leaves it, written in the phone's folder.</summary>
        static School Seeded(Phone phone, Action<JsonNode> change)
        {
            var server = Path.Combine(Phone.RepoRoot, "stubs", "Server");
            // Comments in seed.json are skipped while parsing, and ToJsonString writes the edited
            // tree back without them.
            var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(server, "seed.json")), null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip });
            change(seed);
            // Creates DataDir/school/seed and takes its parent, which gives the stub server's
            // layout: seed.json beside a seed subfolder, so seed-relative paths such as
            // seed/dibujo.jpg keep matching the copied files.
            var folder = Directory.CreateDirectory(Path.Combine(phone.DataDir, "school", "seed")).Parent.FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(server, "seed"))) File.Copy(file, Path.Combine(folder, "seed", Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(folder, "seed.json"), seed.ToJsonString());
            // The server starts on the edited copy; the stub's own seed.json is never changed.
            return School.With("--data \"" + Path.Combine(folder, "seed.json") + "\"");
        }

        /// <summary>A call to the school's server as another teacher of the school (the director's device).</summary>
        internal static string Api(School school, string method, string path, string body)
        {
            using (var http = new HttpClient { BaseAddress = new Uri(school.Url) })
            {
                // The password is sent as the lowercase hex of its SHA-256. The token comes back
                // as a JSON string, and its quotes are trimmed.
                var hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes("carmen123")));
                var token = http.PostAsync("/api/token", new StringContent("{\"U\":\"carmen.pinos\",\"P\":\"" + hash + "\"}", Encoding.UTF8, "application/json")).Result.Content.ReadAsStringAsync().Result.Trim('"');
                // Every Api call blocks on .Result and first asks for a new token.
                var request = new HttpRequestMessage(new HttpMethod(method), path) { Content = new StringContent(body, Encoding.UTF8, "application/json") };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
                // EnsureSuccessStatusCode throws on any non-success status, which fails the
                // calling test.
                return http.SendAsync(request).Result.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>Everything the server holds for the school: G groups, DC documents...</summary>
        static JsonNode Status(School school) => JsonNode.Parse(Api(school, "POST", "/api/teacher/status", "{}"));

        /// <summary>
        /// First throws when no document has that ID, so a missing document fails the test.
        /// </summary>
        static JsonNode Document(School school, int id) => Status(school)["DC"].AsArray().First(d => (int)d["I"] == id);

        /// <summary>A web page served on this machine, for the links the app reads.</summary>
        static HttpListener WebPage(string html, out string url)
        {
            // Binding port 0 lets the OS choose a free port; that listener is stopped at once so
            // HttpListener can take the port for its prefix.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // A background loop answers every request with the same page until the caller disposes
            // the listener.
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var bytes = Encoding.UTF8.GetBytes(html);
                    context.Response.ContentType = "text/html; charset=utf-8";
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            });
            return listener;
        }

        /// <summary>What the phone printed after the last <paramref name="touch"/>, up to the next touch.</summary>
        static string After(string output, string touch)
        {
            // The last occurrence is used, so a repeated touch is read from its final use; the
            // trailing newline keeps pick 1 from matching pick 10.
            int start = output.LastIndexOf("> " + touch + "\n");
            Assert.True(start >= 0, "no se dio el toque " + touch);
            // The slice ends where the next line starting with "> " begins, or runs to the end of
            // the output: for the lines "> a", "x", "> b", "y" and touch a, it returns the first
            // two lines.
            int end = output.IndexOf("\n> ", start + 1);
            return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
        }

        /// <summary>
        /// The lowercase hex SHA-1 of the whole file, used to compare the seed PDF with the phone's
        /// copy.
        /// </summary>
        static string Sha1(string file) => Convert.ToHexStringLower(SHA1.HashData(File.ReadAllBytes(file)));
    }
}
