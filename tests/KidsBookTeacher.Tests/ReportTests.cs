/*
 * Checks daily reports in two ways. ReportTests runs the app on a Phone, each test against its own
 * new School so no test sees another's reports. It reads results from the printed text, sliced at
 * the echoed "> touch" lines by After and Between, and from the server's report values via
 * OnServer. ReportMergeTests calls ReportViewModel.UpdateReports directly on the app's local
 * SQLite database, first storing a base copy and the teacher's unsent copy, then merging a server
 * copy. It pins down the merge rules: the teacher's changes since the base win, counters add the
 * change with a cap, and time lists keep removals and additions from both sides.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Dortatro.Utils;
using KidsBookTeacher.Database;
using KidsBookTeacher.Model;
using KidsBookTeacher.ViewModels;
using SQLite;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>Daily reports through the app on the launcher, each test against a fresh school.</summary>
    public class ReportTests
    {
        /// <summary>
        /// Puts the first sign-in of the teacher account used by most tests in front of the given
        /// touches.
        /// </summary>
        static string[] Ana(params string[] touches) => Phone.FirstSignIn("ana.pinos", "ana123").Concat(touches).ToArray();

        /// <summary>What the phone printed from the last time it was given the touch on.</summary>
        static string After(string output, string touch) => output.Substring(output.LastIndexOf("> " + touch));

        /// <summary>What the phone printed from the first time it was given the touch on until the other touch.</summary>
        static string Between(string output, string touch, string next)
        {
            // Searches for the next touch only from this point on, so an earlier occurrence of it
            // is never used; if either is missing, IndexOf gives -1 and Substring throws.
            int from = output.IndexOf("> " + touch);
            return output.Substring(from, output.IndexOf("> " + next, from) - from);
        }

        /// <summary>The items (Values) of the pupil's report of today on the school's server.</summary>
        static string OnServer(School school, int pupil) => (string)JsonNode.Parse(MainScreenTests.Api(school, "POST", "/api/reports/status", "{}"))["R"].AsArray()
            .Last(r => (int)r["S"] == pupil && ((string)r["D"]).StartsWith(DateTime.Today.ToString("yyyy-MM-dd")))["V"];

        /// <summary>
        /// Covers saving and reading back a report.
        /// </summary>
        [Fact]
        public void PupilsReportIsSavedOnMovingOnAndPastDaysShowReadOnly()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // "tap Siguiente" moves on to the next pupil's report, and that move is what
                // stores this report.
                var first = phone.Run(school.Url, Ana("row lstLiew 1", "tab Informe", "tap Enter", "select FirstDish 4", "tap SecondDishMenu", "pick 3",
                    "select Attitude Bien", "toggle Alert2", "type inputBox Ha dormido bien", "tap Siguiente"));
                // No sign-in touches: this second run on the same phone relies on the state the
                // first run left in its data directory.
                var output = phone.Run(school.Url, "type sbar Lucía", "row lstLiew 1", "tab Informe", "tap PreviousReport",
                    "tap ReportDate", "text " + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd"));

                // The second-dish menu lists the options with "> " before the current one; "pick
                // 3" chose the third, so the saved report names it.
                Assert.Contains("1) Pollo asado con patatas\n  2) > Pollo asado con arroz\n  3) Tortilla de patatas", first);
                Assert.Contains("[pestañas] Mateo Sánchez López: *Informe", After(first, "tap Siguiente"));
                // The slice covers only today's report as reopened, before the previous report is
                // shown.
                var today = Between(output, "row lstLiew 1", "tap PreviousReport");
                Assert.Matches(@"label EnterTime: \d\d:\d\d", today);
                Assert.Contains("rating FirstDish: 4", today);
                Assert.Contains("label: Segundo: Tortilla de patatas", today);
                Assert.Contains("picker Attitude: Bien", today);
                Assert.Contains("switch Alert2: sí", today);
                Assert.Contains("«Ha dormido bien»", today);
                // The milk item is not shown in this pupil's report.
                Assert.DoesNotContain("Milk1", today);
                // The previous report is the seeded absence, sent at 10:00.
                Assert.Contains("label SentTime: Informe enviado a las 10:00\nlabel: Ausente\nswitch Absent: sí", After(output, "tap PreviousReport"));
                // LastIndexOf on "text " finds the date entered three days back, so this is the
                // past report.
                var past = After(output, "text ");
                Assert.Contains("label SentTime: Informe enviado a las 16:00", past);
                Assert.Contains("label: Primero: 4", past);
                // Disabled Enter and Send buttons are what make the past report read-only.
                Assert.Contains("button Enter: Ahora (desactivado)", past);
                Assert.Contains("[barra] Enviar (desactivado)", past);
            }
        }

        [Fact]
        public void MarkingAbsentAsksAndSendsAtOnce()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // "pick 1" accepts the absence confirmation printed below.
                var output = phone.Run(school.Url, Ana("type sbar Daniela", "row lstLiew 1", "tab Informe", "toggle Absent", "pick 1"));

                Assert.Contains("[confirm] ¿Confirma la ausencia? /  / En caso afirmativo el resto del informe se enviará en blanco", output);
                var after = After(output, "pick 1");
                Assert.Contains("== GroupPage: Alumnos ==", after);
                // Confirming returns to the pupil list, where the absent pupil is no longer row 1.
                Assert.DoesNotContain("1) Daniela", after);
            }
        }

        [Fact]
        public void BottleFedPupilGetsBottlesAndDurationSchoolGetsDurations()
        {
            using (var school = new School())
            using (var phone = new Phone())
            using (var robles = new Phone())
            {
                // Opens a bottle-fed pupil; the report shows seven bottle pickers instead of dish
                // ratings and diapers, and sleep has an end button.
                var bottles = After(phone.Run(school.Url, Ana("type sbar Daniela", "row lstLiew 1")), "row lstLiew 1");
                // The other account's school enters sleep as a duration: "1:30" is typed and shown
                // back as "01:30", with no end button.
                var durations = After(robles.Run(school.Url, Phone.FirstSignIn("ana.robles", "ana123")
                    .Concat(new[] { "row lstLiew 1", "tab Informe", "type Sleep1Duration 1:30" }).ToArray()), "type Sleep1Duration");

                Assert.Contains("picker Bottle1: 0 ml", bottles);
                Assert.Contains("picker Bottle7: 0 ml", bottles);
                Assert.DoesNotContain("rating FirstDish", bottles);
                Assert.DoesNotContain("Diaper1", bottles);
                Assert.Contains("button Sleep1End: Fin", bottles);
                Assert.Contains("label: 1. Duración\nentry Sleep1Duration: «01:30»", durations);
                Assert.DoesNotContain("Sleep1End", durations);
            }
        }

        [Fact]
        public void MilkDiapersSleepOutdoorLitterAndTheSecondCounterReachTheServer()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                phone.Run(school.Url, Ana("type sbar Mateo", "row lstLiew 1", "tab Informe", "select Milk1 3", "toggle Diaper1", "toggle Sleep", "toggle Outdoor",
                    "select Deposition6 2", "toggle Litter", "tap Enviar"));

                var values = OnServer(school, 2);
                // Values holds one character per item at the index given by ReportItemType; the
                // six from Milk1 on start with the selected 3, and the rest must sit where the
                // toggled items' enum positions put them.
                Assert.Equal("301011", values.Substring((int)ReportItemType.Milk1, 6));
                // The selected 2 at Deposition6 followed by the next two item characters.
                Assert.Equal("201", values.Substring((int)ReportItemType.Deposition6, 3));
            }
        }

        [Fact]
        public void TheDatePromptSavesTodaysChangesBeforeMoving()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // Changes today's report, moves to a past date, then opens the date prompt again
                // and cancels it.
                var output = phone.Run(school.Url, Ana("row lstLiew 1", "tab Informe", "select SecondDish 4", "type inputBox Ha comido todo",
                    "tap ReportDate", "text " + DateTime.Today.AddDays(-2).ToString("yyyy-MM-dd"), "tap ReportDate", "cancel"));

                // The last slice must still hold the rating and the message typed before the date
                // changed, so they were stored before moving.
                var today = After(output, "cancel");
                Assert.Contains("rating SecondDish: 4", today);
                Assert.Contains("«Ha comido todo»", today);
            }
        }

        [Fact]
        public void SendingClosesThePageAndAsksBeforeResendingAnUnchangedReport()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // The second send of the unchanged report is answered with "pick 2" at the resend
                // question.
                var output = phone.Run(school.Url, Ana("row lstLiew 1", "tab Informe", "select FirstDish 4", "select Poo 1", "tap Enviar",
                    "type sbar Lucía", "row lstLiew 1", "tab Informe", "tap Enviar", "pick 2"));

                // Only the output of the first send, up to the next search, is checked here.
                var sent = Between(output, "tap Enviar", "type sbar");
                // Sending returns to the class list tab, where the pupil's row now ends with the
                // send time.
                Assert.Contains("[pestañas] Aula Azul: *Alumnos", sent);
                Assert.Matches(@"Lucía Martínez Pérez · Alergia a la proteína de leche de vaca · \d\d:\d\d", sent);
                // The last send of the unchanged report prints the resend question.
                Assert.Contains("[confirm] Este informe ya se ha enviado / ¿Desea volver a enviarlo?", After(output, "tap Enviar"));
            }
        }

        [Fact]
        public void PullToRefreshMergesWhatAnotherPhoneSent()
        {
            using (var school = new School())
            using (var phone = new Phone())
            using (var other = new Phone())
            using (var session = phone.Open(school.Url))
            {
                // An open session keeps the app running between touches; each touch is sent with
                // the echo expected back, and the report is entered on this phone before the other
                // phone sends.
                foreach (var touch in Ana("row lstLiew 1", "tab Informe", "tap Enter", "wait 1")) session.Send(touch, "> " + touch);
                // A different teacher account on another phone sends the same pupil's report with
                // a pee count and a message.
                other.Run(school.Url, Phone.FirstSignIn("carmen.pinos", "carmen123")
                    .Concat(new[] { "row lstLiew 1", "tab Informe", "select Pee 2", "type inputBox Desde el aula verde", "tap Enviar" }).ToArray());
                // Pull-to-refresh on the report view, then a wait, before reading what the merge
                // produced.
                session.Send("refresh ReportView", "> refresh ReportView");
                session.Send("wait 1", "> wait 1");
                var after = After(session.Output, "refresh ReportView");

                Assert.Contains("rating Pee: 2", after);
                Assert.Contains("«Desde el aula verde»", after);
                // The enter time set on this phone survives alongside the other phone's items.
                Assert.Matches(@"label EnterTime: \d\d:\d\d", after);
            }
        }

        [Fact]
        public void SeveralPupilsGetTheValuesSetMergedIntoTodaysReports()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // After setting the first pupil's dish, several pupils are edited at once through
                // the check and edit icons and saved; then two pupils' reports are reopened.
                var output = phone.Run(school.Url, Ana("row lstLiew 1", "tab Informe", "select FirstDish 4", "back",
                    "tap ic_check", "tap ic_mode_edit.png", "select Milk1 3", "toggle Diaper1", "select Activity Cuentos", "type Sleep1Start 12:30", "type inputBox De excursión", "tap Guardar",
                    "type sbar Lucía", "row lstLiew 1", "tab Informe", "back", "type sbar Mateo", "row lstLiew 1", "tab Informe"));

                var lucia = Between(output, "type sbar Lucía", "type sbar Mateo");
                var mateo = After(output, "type sbar Mateo");
                // The dish set before the multi-edit is still there, so the multi-edit values were
                // merged in rather than replacing the report.
                Assert.Contains("rating FirstDish: 4", lucia);
                Assert.Contains("rating Milk1: 3", mateo);
                var multi = Between(output, "tap ic_mode_edit.png", "select Milk1");
                // The multi-edit page offers neither the dish ratings nor the attitude picker.
                Assert.DoesNotContain("FirstDish", multi);
                Assert.DoesNotContain("Attitude", multi);
                foreach (var report in new[] { lucia, mateo })
                {
                    Assert.Contains("picker Activity: Cuentos", report);
                    Assert.Contains("label: Siesta\nlabel: 12:30", report);
                    Assert.Contains("«De excursión»", report);
                    Assert.Contains("switch Diaper1: sí", report);
                }
            }
        }

        [Fact]
        public void MealWizardSetsEveryRowAndSavesTodaysReportsWithBreakfastOnlyForHigherEditions()
        {
            using (var school = new School())
            using (var phone = new Phone())
            using (var robles = new Phone())
            {
                // "pick 1" in the actions menu opens the meal wizard; the 4 icon on the
                // first-course tab rates every row 4 before saving.
                var output = phone.Run(school.Url, Ana("tap ic_more_vert.png", "pick 1", "tab Primero", "tap ic_pie_4", "tap Guardar",
                    "type sbar Mateo", "row lstLiew 1", "tab Informe"));
                var basic = robles.Run(school.Url, Phone.FirstSignIn("ana.robles", "ana123").Concat(new[] { "tap ic_more_vert.png", "pick 1" }).ToArray());

                Assert.Contains("[pestañas] Asistente de Comedor: *Desayuno | Primero | Segundo | Postre | Merienda", output);
                Assert.Contains("1) Lucía Martínez Pérez · rating: 4\n  2) Mateo Sánchez López · rating: 4", After(output, "tap ic_pie_4"));
                Assert.Contains("rating FirstDish: 4", After(output, "type sbar Mateo"));
                // The other account's wizard has no breakfast tab.
                Assert.Contains("[pestañas] Asistente de Comedor: *Primero | Segundo | Postre | Merienda", basic);
            }
        }

        [Fact]
        public void RollCallMarksAbsencesInTodaysReportsOnlyWhereTheSchoolHasIt()
        {
            using (var school = new School())
            using (var phone = new Phone())
            using (var robles = new Phone())
            {
                // "pick 2" opens roll call; tapping row 2 marks that pupil absent, and reopening
                // roll call shows the mark.
                var output = phone.Run(school.Url, Ana("tap ic_more_vert.png", "pick 2", "row lstLiew 2", "tap Guardar", "tap ic_more_vert.png", "pick 2"));
                var without = robles.Run(school.Url, Phone.FirstSignIn("ana.robles", "ana123").Concat(new[] { "tap ic_more_vert.png" }).ToArray());

                Assert.Contains("== PresenceWizard: Pasar lista ==", output);
                Assert.Contains("1) Daniela Romero Díaz\n  2) Lucía Martínez Pérez · Ausente\n  3) Mateo Sánchez López", After(output, "pick 2"));
                // Without roll call, the other account's actions menu has only two entries.
                Assert.Contains("[actionsheet] Acciones\n  1) Asistente de comedor\n  2) Enviar informes pendientes aula", without);
            }
        }

        [Fact]
        public void PendingReportsOfTheClassAreSentUntilNoneIsLeft()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // The meal wizard first gives both pupils a rating so they have pending reports;
                // then send-pending is chosen and confirmed with "pick 1", and chosen again.
                var output = phone.Run(school.Url, Ana("tap ic_more_vert.png", "pick 1", "tab Primero", "tap ic_pie_3", "tap Guardar",
                    "tap ic_more_vert.png", "pick 3", "pick 1", "tap ic_more_vert.png", "pick 3"));

                Assert.Contains("[confirm] Aviso: ¿Está seguro que quiere enviar todos los informes pendientes de este aula?", output);
                // Each sent pupil's row ends with a time; the (.*\n)* part lets any lines lie
                // between the two rows.
                Assert.Matches(@"1\) Lucía Martínez Pérez · Alergia a la proteína de leche de vaca · \d\d:\d\d(.*\n)*.*2\) Mateo Sánchez López · \d\d:\d\d", After(output, "pick 1"));
                // The second send-pending finds nothing left.
                Assert.Contains("[alert] No hay informes pendientes de enviar", After(output, "pick 3"));
            }
        }

        [Fact]
        public void ClassReportShowsAttendanceAndMenusOfPresentPupilsForClassesOnly()
        {
            using (var school = new School())
            using (var phone = new Phone())
            {
                // After marking one of three pupils absent, the class report is opened; then the
                // script goes back, opens the third side-menu entry and its actions menu.
                var output = phone.Run(school.Url, Ana("tap ic_more_vert.png", "pick 2", "row lstLiew 2", "tap Guardar", "tap ic_more_vert.png", "pick 4",
                    "back", "menu", "row ListViewMenu 3", "tap ic_more_vert.png"));

                var report = After(output, "pick 4");
                Assert.Contains("== GroupReportPage: Informe Aula ==", report);
                // Three pupils with one absent give 2 in class and 1 absent.
                Assert.Contains("chart: en clase 2 · ausentes 1", report);
                // The menu list counts only present pupils: 2 for this menu.
                Assert.Contains("list lstLiew:\n  1) Basal · 2\n", report);
                // The third side-menu entry's actions menu must not offer the class report.
                Assert.DoesNotContain("Informe del aula", After(output, "tap ic_more_vert.png"));
            }
        }
    }

    /// <summary>The merge of a report received from the server (UpdateReports), in this process on the app's own database.</summary>
    public class ReportMergeTests
    {
        /// <summary>
        /// One connection to the app's database, shared by every test of this class.
        /// </summary>
        static readonly SQLiteConnection db = AppDatabase.Open();

        /// <summary>
        /// xUnit builds a new instance for each test, so reports and base copies are emptied before
        /// each one. The students use InsertOrReplace so reruns keep the same keys; student 2 is
        /// bottle-fed.
        /// </summary>
        public ReportMergeTests()
        {
            db.DeleteAll<Report>();
            db.DeleteAll<Report_Base>();
            db.InsertOrReplace(new Student { ID = 1, SchoolID = 1, Name = "Lucía" });
            db.InsertOrReplace(new Student { ID = 2, SchoolID = 1, Name = "Daniela", FoodType = FoodTypeEnum.Bottle });
        }

        /// <summary>Today's report of the pupil, with one Values character per item changed.</summary>
        static Report Today(int student, Action<Report> change, params (ReportItemType item, char value)[] values)
        {
            // Starts from the pupil's empty report, then sets the pupil and food type on it so the
            // merge sees the right student.
            var report = ReportViewModel.GetEmptyReport(db.Get<Student>(student));
            report.StudentID = student;
            report.FoodType = db.Get<Student>(student).FoodType;
            var chars = report.Values.ToCharArray();
            // Each pair writes its character at the index of its item in Values.
            foreach (var v in values) chars[(int)v.item] = v.value;
            report.Values = new string(chars);
            // The change runs after the item characters and may be null.
            change?.Invoke(report);
            return report;
        }

        /// <summary>Stores the last server copy (the base) and the teacher's unsent copy, then merges the server's new copy.</summary>
        static Report Merge(Report server, Report base_, Report saved)
        {
            // A base is stored as a Report_Base clone; with null none is stored, the case
            // WithoutABaseTheEmptyReportIsTheBase checks.
            if (base_ != null) db.Insert(base_.CloneJson<Report, Report_Base>());
            // Forced unsent so the merge treats it as the teacher's pending copy.
            saved.Sent = false;
            db.Insert(saved);
            ReportViewModel.UpdateReports(new List<Report> { server }, 1);
            // Reads back the local report that the merge left for this pupil and date.
            return ReportViewModel.GetSavedReport(server.StudentID, server.Date);
        }

        static char At(Report report, ReportItemType item) => report.Values[(int)item];

        [Fact]
        public void TeachersChangesSinceTheLastServerCopyWinAndTheRestIsTheServers()
        {
            // EnterTime: base 540, teacher 600, server 560, so the teacher changed it and 600
            // wins. Attitude: base 1, teacher 2, server 3, so 2 wins. Activity, Message and the
            // first-dish menu were left alone by the teacher, so the server's values come through.
            var merged = Merge(
                server: Today(1, r => { r.EnterTime = 560; r.Message = "Hola"; r.FirstDishMenu = 2; }, (ReportItemType.Attitude, '3'), (ReportItemType.Activity, '4')),
                base_: Today(1, r => r.EnterTime = 540, (ReportItemType.Attitude, '1')),
                saved: Today(1, r => r.EnterTime = 600, (ReportItemType.Attitude, '2')));

            Assert.Equal(600, merged.EnterTime);
            Assert.Equal('2', At(merged, ReportItemType.Attitude));
            Assert.Equal('4', At(merged, ReportItemType.Activity));
            Assert.Equal("Hola", merged.Message);
            Assert.Equal(2, merged.FirstDishMenu);
            // The result stays unsent because it still holds teacher changes.
            Assert.False(merged.Sent);
            // After the merge the base becomes the server copy, hence 560.
            Assert.Equal(560, ReportViewModel.GetSaved_BaseReport(1, DateTime.Today).EnterTime);
        }

        [Fact]
        public void WithoutABaseTheEmptyReportIsTheBase()
        {
            var merged = Merge(
                server: Today(1, r => { r.EnterTime = 560; r.Message = "Hola"; }),
                base_: null,
                saved: Today(1, r => r.ExitTime = 990));

            // With no base the empty report is compared: the teacher did not touch EnterTime, so
            // the server's 560 stays, while the teacher's ExitTime 990 is kept.
            Assert.Equal(560, merged.EnterTime);
            Assert.Equal(990, merged.ExitTime);
            Assert.Equal("Hola", merged.Message);
        }

        [Fact]
        public void CountersAddTheTeachersChangeKeptWithin0And4()
        {
            var added = Merge(Today(1, null, (ReportItemType.Pee, '2'), (ReportItemType.Deposition6, '1')),
                Today(1, null, (ReportItemType.Pee, '1'), (ReportItemType.Deposition6, '3')),
                Today(1, null, (ReportItemType.Pee, '2'), (ReportItemType.Deposition6, '1')));
            var high = Merge(Today(2, null, (ReportItemType.Pee, '3')), null, Today(2, null, (ReportItemType.Pee, '4')));

            // Pee: base 1, teacher 2, so +1 on the server's 2 gives 3.
            Assert.Equal('3', At(added, ReportItemType.Pee));
            // Deposition6: base 3, teacher 1, so -2 on the server's 1 gives -1, raised to 0.
            Assert.Equal('0', At(added, ReportItemType.Deposition6));
            // Whatever the teacher added on top of the server's 3 is capped at 4.
            Assert.Equal('4', At(high, ReportItemType.Pee));
        }

        [Fact]
        public void RemovedAndAddedTimesFollowTheTeacher()
        {
            var merged = Merge(
                server: Today(1, r => { r.SleepTimes = "[600,660,800,830,0,0,0,0]"; r.PooTimes = "[610,1000,0,0,0]"; },
                    (ReportItemType.Deposition1, '1'), (ReportItemType.Deposition2, '3'), (ReportItemType.ResultFecal, '2')),
                base_: Today(1, r => { r.SleepTimes = "[600,660,0,0,0,0,0,0]"; r.PooTimes = "[610,0,0,0,0]"; },
                    (ReportItemType.Deposition1, '1'), (ReportItemType.ResultFecal, '1')),
                saved: Today(1, r => { r.SleepTimes = "[700,720,0,0,0,0,0,0]"; r.PooTimes = "[900,0,0,0,0]"; },
                    (ReportItemType.Deposition1, '2'), (ReportItemType.ResultFecal, '1')));
            var bottles = Merge(
                server: Today(2, r => r.FoodTimes = "[540,630,0,0,0,0,0]", (ReportItemType.Breaktfast, '8'), (ReportItemType.BreakfastSolid, '9')),
                base_: Today(2, r => r.FoodTimes = "[540,0,0,0,0,0,0]", (ReportItemType.Breaktfast, '8')),
                saved: Today(2, r => r.FoodTimes = "[540,720,0,0,0,0,0]", (ReportItemType.Breaktfast, '8'), (ReportItemType.BreakfastSolid, 'A')));

            // The teacher removed the 600–660 sleep and added 700–720, and the server added
            // 800–830; the result keeps the teacher's pair then the server's, in six entries.
            Assert.Equal("[700,720,800,830,0,0]", merged.SleepTimes);
            // The teacher replaced the 610 poo time with 900, and the server added 1000.
            Assert.Equal("[900,1000,0,0,0]", merged.PooTimes);
            // Each Deposition character travels with the poo time at the same position: the
            // teacher's 2 for 900, the server's 3 for 1000, and empty after that.
            Assert.Equal("23000", merged.Values.Substring((int)ReportItemType.Deposition1, 5));
            // Bottle times: the server's 630 comes before the teacher's 720, after the shared 540.
            Assert.Equal("[540,630,720,0,0,0,0]", bottles.FoodTimes);
            // The item characters follow their times: 8 for 540, the server's 9 for 630 and the
            // teacher's A for 720.
            Assert.Equal("89A0000", bottles.Values.Substring((int)ReportItemType.Breaktfast, 7));
        }

        [Fact]
        public void PastDaysAndReportsWithoutUnsentChangesTakeTheServersCopyAsSent()
        {
            // A past day's unsent local copy; no base is stored.
            var yesterday = Today(1, r => { r.Date = DateTime.Today.AddDays(-1); r.Message = "Mío"; });
            db.Insert(yesterday);
            // Today's copy for pupil 2, already sent.
            var sent = Today(2, r => { r.Message = "Enviado"; r.Sent = true; });
            db.Insert(sent);
            ReportViewModel.UpdateReports(new List<Report>
            {
                Today(1, r => { r.Date = DateTime.Today.AddDays(-1); r.Message = "Del servidor"; }),
                Today(2, r => r.Message = "Del servidor")
            }, 1);

            // In both cases the server's copy replaces the local one and is marked sent.
            foreach (var report in new[] { ReportViewModel.GetSavedReport(1, DateTime.Today.AddDays(-1)), ReportViewModel.GetSavedReport(2, DateTime.Today) })
            {
                Assert.Equal("Del servidor", report.Message);
                Assert.True(report.Sent);
            }
        }
    }
}
