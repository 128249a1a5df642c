/*
 * Checks the text side of a pupil's conversation: reading and marking as read, sending, quick
 * replies, broadcasts to a group or a selection, push notices and deletion. All tests share one
 * School fixture and start fresh phones that sign in through SignedIn; a later Run on the same
 * phone needs only the touches that reach the conversation. The push test keeps one app open and
 * drives it step by step with Send and Shows, posting family messages to the server in between.
 */
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace KidsBookTeacher.Tests
{
    public class MessagingTests : IClassFixture<School>
    {
        readonly School school;

        public MessagingTests(School school)
        {
            this.school = school;
        }

        static string[] SignedIn(params string[] touches) => Phone.FirstSignIn("ana.pinos", "ana123").Concat(touches).ToArray();

        [Fact]
        public void OpeningTheConversationShowsItAndMarksItRead()
        {
            using (var phone = new Phone())
            {
                var output = phone.Run(school.Url, SignedIn("row lstLiew Lucía", "back"));

                Assert.Contains("1) Lucía Martínez Pérez · Alergia a la proteína de leche de vaca · ●", output);
                Assert.Contains("== MessagingPage: Mensajes ==", output);
                Assert.Contains("1) Buenos días, Lucía ha dormido poco esta noche, puede que esté cansada. · Mamá de Lucía - 8:45", output);
                // After the last back the unread dot is gone: the pupil's line ends right after
                // the allergy text.
                Assert.Contains("Lucía Martínez Pérez · Alergia a la proteína de leche de vaca\n", output.Substring(output.LastIndexOf("> back")));
            }
        }

        [Fact]
        public void SentTextIsStoredOnceWithTheServersId()
        {
            using (var phone = new Phone())
            {
                // The first Enviar is touched while the box is still empty.
                phone.Run(school.Url, SignedIn("row lstLiew Lucía", "tap Enviar", "type inputBox Hola, hoy ha comido todo", "tap Enviar"));

                // A new start reloads the conversation from the server.
                var output = phone.Run(school.Url, "row lstLiew Lucía", "tab Mensajes");

                // Exactly one line holds the sent text, so the message is not shown twice.
                Assert.Single(output.Split('\n'), l => l.Contains(") Hola, hoy ha comido todo · Ana"));
                Assert.DoesNotContain(") —", output.Substring(output.IndexOf("MessagingPage")));
            }
        }

        [Fact]
        public void QuickReplyGoesToTheBox()
        {
            using (var phone = new Phone())
            {
                // Pick 5 chooses a quick reply, which is written into the input box instead of
                // being sent.
                var output = phone.Run(school.Url, SignedIn("row lstLiew Lucía", "tap Respuestas rápidas", "pick 5"));

                Assert.Contains("editor inputBox: «Ok, gracias por avisar»", output);
            }
        }

        [Fact]
        public void BroadcastGoesToEveryPupilOfTheGroup()
        {
            using (var phone = new Phone())
            {
                // The voice icon opens a broadcast to the whole group; the message then appears in
                // another pupil's conversation, marked AULA.
                var output = phone.Run(school.Url, SignedIn("tap ic_record_voice.png", "type inputBox Mañana excursión al parque", "tap Enviar", "row lstLiew Daniela", "tab Mensajes"));

                Assert.Contains("label Recipients: Para todo el aula Aula Azul", output);
                Assert.Contains("Mañana excursión al parque · AULA - Ana", output);
            }
        }

        [Fact]
        public void BroadcastToSelectedPupilsNeedsTwo()
        {
            using (var phone = new Phone())
            {
                // Two broadcast attempts with different selections: the assertions show one going
                // to two selected pupils and one refused for having fewer than two.
                var output = phone.Run(school.Url, SignedIn("tap ic_check", "toggle GroupListView 1", "tap ic_record_voice.png", "back", "tap Desmarcar todos", "toggle GroupListView 2", "tap ic_record_voice.png"));

                Assert.Contains("label Recipients: Para los 2 alumnos seleccionados", output);
                Assert.Contains("[alert] Para una difusión debe seleccionar al menos dos estudiantes", output);
            }
        }

        [Fact]
        public void PushNoticeDownloadsTheNewMessage()
        {
            using (var phone = new Phone())
            {
                using (var app = phone.Open(school.Url))
                {
                    // Each sign-in touch waits for its own echo before the next one is sent.
                    foreach (var touch in SignedIn()) app.Send(touch, "> " + touch);
                    // Waits for the pupil list before the family messages are posted.
                    app.Shows("Daniela Romero Díaz · Biberón de 210 ml a las 11:00\n");
                    using (var http = new HttpClient())
                    {
                        // Family messages for pupils 5, 3 and 1 are posted in that order, with no
                        // token.
                        foreach (var message in new[] { "{\"S\":5,\"C\":\"Hugo trae el chubasquero\"}", "{\"S\":3,\"C\":\"¿Ha dormido la siesta?\"}", "{\"S\":1,\"C\":\"¿Ha comido?\"}" })
                        {
                            http.PostAsync(school.Url + "/family/messages", new StringContent(message, Encoding.UTF8, "application/json")).Wait();
                        }
                    }

                    // The newer message's notice comes first; the older one still comes with its own.
                    app.Send("push studentid=1", "> push studentid=1");
                    // After the second push, pupil 3's row must show the unread ●.
                    app.Send("push studentid=3", "Daniela Romero Díaz · Biberón de 210 ml a las 11:00 · ●");
                    // Opening that row shows the family's question.
                    app.Send("row lstLiew Daniela", "¿Ha dormido la siesta?");
                }

                // Hugo's notice never came: his message comes with the next start's sync.
                Assert.Contains("Hugo Torres Molina · ●", phone.Run(school.Url, "menu", "row ListViewMenu Aula"));
            }
        }

        [Fact]
        public void DeletedMessagesLeaveThisPhoneAndOthers()
        {
            using (var teacher = new Phone())
            using (var director = new Phone())
            {
                // The teacher's phone sends two messages in the same conversation.
                teacher.Run(school.Url, SignedIn("row lstLiew Lucía", "type inputBox Mensaje equivocado", "tap Enviar", "type inputBox Otro equivocado", "tap Enviar"));
                // Deletes the first message, found by its text, and confirms with pick 1.
                var deleted = teacher.Run(school.Url, "row lstLiew Lucía", "tab Mensajes", "action lstLiew \"Mensaje equivocado\" Borrar", "pick 1");
                // A second phone signs in as another account and deletes the other message.
                director.Run(school.Url, Phone.FirstSignIn("carmen.pinos", "carmen123").Concat(new[] { "row lstLiew Lucía", "action lstLiew \"Otro equivocado\" Borrar", "pick 1" }).ToArray());
                var after = teacher.Run(school.Url, "row lstLiew Lucía", "tab Mensajes");

                Assert.Contains("¿Está seguro que quiere borrar el mensaje?", deleted);
                Assert.DoesNotContain("Mensaje equivocado", after);
                // This message is looked for only from the messages page onward.
                Assert.DoesNotContain("Otro equivocado", after.Substring(after.IndexOf("MessagingPage")));
            }
        }
    }
}
