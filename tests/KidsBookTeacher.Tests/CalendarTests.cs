using System;
using System.IO;
using System.Linq;
using Xunit;

namespace KidsBookTeacher.Tests
{
    /// <summary>Events, food menus, settings and the time register, from the side menu.</summary>
    public class CalendarTests : IClassFixture<School>
    {
        readonly School school;

        public CalendarTests(School school)
        {
            this.school = school;
        }

        /// <summary>
        /// The sign-in touches come first. A later Run on the same phone can start straight at the
        /// menu, as the second run in WithoutEditEventsOnlyGroupEventsAreChanged does.
        /// </summary>
        static string[] SignedIn(string user, string password, params string[] touches) => Phone.FirstSignIn(user, password).Concat(touches).ToArray();

        /// <summary>What the phone showed after the last touch.</summary>
        static string LastScreen(string output) => output.Substring(output.LastIndexOf("--- pantalla ---"));

        [Fact]
        public void SchoolEventWithALinkIsSavedOpensAndReachesTheNextSync()
        {
            using (var phone = new Phone())
            using (var director = new Phone())
            {
                var output = phone.Run(school.Url, SignedIn("ana.pinos", "ana123", "menu", "row ListViewMenu 6", "tap FAB", "type inputBox Teatro de Navidad",
                    "type inputBox2 Teatro Romea", "type inputBox3 www.example.com/teatro", "tap GENERICO", "pick 2", "tap Guardar", "row lstLiew 1"));
                // A second phone signed in as another user sees the event only through the server.
                var synced = director.Run(school.Url, SignedIn("carmen.pinos", "carmen123", "menu", "row ListViewMenu 6"));

                Assert.Contains("2) FESTIVO", output);
                Assert.Contains("Teatro de Navidad · Teatro Romea  {Editar, Eliminar}", output);
                Assert.Contains("[navegador] http://www.example.com/teatro", output);
                Assert.Contains("Teatro de Navidad · Teatro Romea", synced);
            }
        }

        [Fact]
        public void GroupEventActsByItsActionAndOffersNoClosedDay()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, SignedIn("ana.pinos", "ana123", "menu", "row ListViewMenu 6", "tap CENTRO EDUCATIVO", "pick 2",
                    "row lstLiew 1", "pick 1", "row lstLiew 2", "tap FAB", "tap GENERICO"));

                Assert.Contains("area Aula Azul (tocar)", output);
                Assert.Contains("[alert] Trataremos la adaptación y el horario de la siesta", output);
                Assert.Contains("[intent] android.intent.action.DIAL tel:968123456", output);
                Assert.Contains("[actionsheet] Tipo evento", output);
                // Group events must not offer the FESTIVO type that school events list.
                Assert.DoesNotContain("FESTIVO", output);
            }
        }

        [Fact]
        public void EventIsEditedAndDeleted()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, SignedIn("ana.pinos", "ana123", "menu", "row ListViewMenu 6", "tap CENTRO EDUCATIVO", "pick 3",
                    "action lstLiew 1 Editar", "type inputBox Excursión al zoo", "tap Guardar", "action lstLiew 1 Eliminar", "pick 1"));

                Assert.Contains("Excursión al zoo · Granja El Molino  {Editar, Eliminar}", output);
                Assert.Contains("¿Está seguro que quiere eliminar el evento?", output);
                // Only the last screen is searched, since earlier screens still listed the event.
                Assert.Contains("No hay eventos", LastScreen(output));
            }
        }

        [Fact]
        public void EventAndMenuStayAsShownWhenTheirDeletionFails()
        {
            using (var line = new Line(school.Url))
            using (var phone = new Phone())
            {
                // Signs in against the line's address, which the app session below also uses, so
                // cutting the line cuts that session off from the server.
                phone.Run(line.Url, Phone.FirstSignIn("ana.pinos", "ana123"));
                using (var app = phone.Open(line.Url))
                {
                    app.Send("menu", "== ContentPage: Menú ==");
                    app.Send("row ListViewMenu 6", "Fiesta local");
                    // From here the line fails requests, so the deletions below cannot reach the
                    // server.
                    line.Cut(true);
                    app.Send("action lstLiew \"Fiesta local\" Eliminar", "¿Está seguro que quiere eliminar el evento?");
                    // This pick 1 confirms the deletion and an alert follows; the next pick 1
                    // dismisses it.
                    app.Send("pick 1", "[alert]");
                    app.Send("pick 1", "> pick 1");
                    // Opening the event for editing still shows its name, so it stayed in the
                    // list.
                    app.Send("action lstLiew \"Fiesta local\" Editar", "entry inputBox: «Fiesta local»");
                    app.Send("back", "== HomePage");
                    app.Send("menu", "== ContentPage: Menú ==");
                    app.Send("row ListViewMenu 7", "Macarrones con tomate");
                    app.Send("row lstLiew Macarrones con tomate", "== MenuEditorPage");
                    app.Send("tap Eliminar", "¿ Está seguro que quiere eliminar este menú ?");
                    app.Send("pick 1", "[alert]");
                    app.Send("pick 1", "> pick 1");
                    // The line is restored before saving, so the save reaches the server and the
                    // food calendar is shown again.
                    line.Cut(false);
                    app.Send("tap Guardar", "== FoodCalendarPage");
                    // Searching from the last FoodCalendarPage heading checks the list shown after
                    // saving, not an earlier one.
                    app.Shows("Macarrones con tomate · Albóndigas en salsa", app.Output.LastIndexOf("== FoodCalendarPage"));
                }
            }
        }

        [Fact]
        public void WithoutEditEventsOnlyGroupEventsAreChanged()
        {
            using (var phone = new Phone())
            {
                // marta.pinos reaches the calendar at menu row 5 instead of 6. Her event rows
                // offer no Editar actions and show no add button.
                var output = phone.Run(school.Url, SignedIn("marta.pinos", "marta123", "menu", "row ListViewMenu 5"));
                var group = phone.Run(school.Url, "menu", "row ListViewMenu 5", "tap CENTRO EDUCATIVO", "pick 2");

                Assert.Contains("Fiesta local", output);
                Assert.DoesNotContain("{Editar", output);
                Assert.DoesNotContain("button FAB", output);
                Assert.Contains("button FAB", LastScreen(group));
            }
        }

        [Fact]
        public void MenuIsAddedEditedDeletedAndReachesTheNextSync()
        {
            using (var phone = new Phone())
            using (var director = new Phone())
            {
                // The new menu is dated ten days ahead in yyyy-MM-dd form. Row 8 then has its
                // dessert changed to Kiwi, and row 1 is deleted.
                var output = phone.Run(school.Url, SignedIn("ana.pinos", "ana123", "menu", "row ListViewMenu 7", "tap FAB", "pick 3",
                    "date datePicker " + DateTime.Today.AddDays(10).ToString("yyyy-MM-dd"), "type Breakfast Leche", "type FirstDish Lentejas",
                    "type SecondDish Tortilla", "type Desert Pera", "type Snack Yogur", "tap Guardar", "row lstLiew 8", "type Desert Kiwi", "tap Guardar",
                    "row lstLiew 1", "tap Eliminar", "pick 1"));
                var synced = director.Run(school.Url, SignedIn("carmen.pinos", "carmen123", "menu", "row ListViewMenu 7"));

                Assert.Contains("Vegetariano · Leche · Lentejas · Tortilla · Pera · Yogur", output);
                Assert.Contains("Vegetariano · Leche · Lentejas · Tortilla · Kiwi · Yogur", LastScreen(output));
                // Deleting row 1 must remove "Pollo asado con patatas" both here and on the
                // director's phone.
                Assert.DoesNotContain("Pollo asado con patatas", LastScreen(output));
                Assert.Contains("Vegetariano · Leche · Lentejas · Tortilla · Kiwi · Yogur", synced);
                Assert.DoesNotContain("Pollo asado con patatas", synced);
            }
        }

        [Fact]
        public void SettingsKeepThePasswordChoiceAndOpenTheBatteryScreen()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, SignedIn("ana.pinos", "ana123", "menu", "row ListViewMenu 10", "tap Optimización de batería", "pick 1",
                    "back", "menu", "row ListViewMenu 10", "toggle RememberPassword"));
                // A run with no touches shows the screen the app opens with next time: an empty
                // password field and no GroupPage.
                var next = phone.Run(school.Url);

                Assert.DoesNotContain("Registro horario", output);
                Assert.Contains("switch RememberPassword: sí", output);
                // The battery label reads activada before the confirm and desactivada after pick
                // 1.
                Assert.Contains("label BatteryLabel: Optimización de batería: activada", output);
                Assert.Contains("[confirm] Optimización de batería", output);
                Assert.Contains("label BatteryLabel: Optimización de batería: desactivada", output);
                Assert.Contains("entry PasswordEntry: «»", next);
                Assert.DoesNotContain("GroupPage", next);
            }
        }

        [Fact]
        public void TimeIsRegisteredOnlyWithThePhonesLocation()
        {
            using (var phone = new Phone())
            {
                // Without a location file the phone gives no position, so Entrada stays on the
                // register page with an alert.
                var refused = phone.Run(school.Url, SignedIn("marta.pinos", "marta123", "menu", "row ListViewMenu 9", "tap Entrada", "pick 1"));
                // Writing latitude and longitude into the phone's location file gives the next run
                // a position.
                File.WriteAllText(Path.Combine(phone.DataDir, "location"), "37.9922 -1.1307");
                var output = phone.Run(school.Url, "menu", "row ListViewMenu 9", "tap Entrada");

                Assert.Contains("== RegisterTimesPage: Registro horario ==", refused);
                Assert.Contains("[alert] No se ha podido obtener la ubicación del teléfono", refused);
                Assert.Contains("[alert] Entrada registrada a las", output);
                // After a successful entry the app returns to GroupPage.
                Assert.Contains("== GroupPage", LastScreen(output));
            }
        }
    }
}
