// The person's touches, one a line:
//   tap X              a button, toolbar item or tappable element by x:Name, text or image
//   type NAME TEXT     writes TEXT in the entry, editor or search bar NAME, as the keyboard does
//   toggle NAME [N]    turns the switch NAME, or the switch of row N (1-based) of the list NAME or in NAME
//   select NAME V      chooses V (text or 0-based number) in a picker or segmented control, or the rating V
//   date NAME D        sets the date picker NAME to D (yyyy-MM-dd)
//   row LIST N|TEXT    taps row N (1-based), or the first row showing TEXT, of list LIST
//   action LIST N T    runs the context action T of row N (a long press); N may be "TEXT"
//   refresh NAME       pulls the list or pull-to-refresh NAME down
//   tab TITLE          switches to the tab TITLE
//   menu               opens or closes the side menu
//   pick N             answers the open dialog with its option N
//   text T             answers the open prompt with T
//   file PATH...       answers the open file picker (gallery, camera, microphone) with files
//   cancel             closes the open dialog without an answer
//   back               the phone's back button
//   share PATH | share-text T   shares a file or a text into the app from another app
//   push K=V ...       a notice of the push service arrives for the app (e.g. push studentid=2)
//   notice K=V ...     the person taps a notice with that data, which opens the app
//   wait MS            lets the phone run for MS milliseconds
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Content;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    class Touches
    {
        readonly global::Android.App.Activity activity;

        public Touches(global::Android.App.Activity activity)
        {
            this.activity = activity;
        }

        public void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var command = parts[0];
            var rest = parts.Length > 1 ? parts[1].Trim() : "";
            var words = rest.Split(new[] { ' ' }, 2);
            var name = words[0];
            var value = words.Length > 1 ? words[1] : "";
            switch (command)
            {
                case "tap": Tap(rest); break;
                case "type": SetProperty<InputView>(name, v => ((IElementController)v).SetValueFromRenderer(InputView.TextProperty, value)); break;
                case "toggle": Toggle(name, value); break;
                case "select": Select(name, value); break;
                case "date": SetProperty<DatePicker>(name, d => d.Date = DateTime.Parse(value)); break;
                case "row": Row(name, value, null); break;
                case "action":
                    var quoted = value.StartsWith("\"");
                    var end = quoted ? value.IndexOf('"', 1) : value.IndexOf(' ');
                    Row(name, quoted ? value.Substring(1, end - 1) : value.Substring(0, end), value.Substring(end + 1).Trim());
                    break;
                case "refresh": Refresh(rest); break;
                case "tab": Tab(rest); break;
                case "menu":
                    var masterdetail = Platform.ShownPages.OfType<MasterDetailPage>().First();
                    masterdetail.IsPresented = !masterdetail.IsPresented;
                    break;
                case "pick": Dialog().Pick(int.Parse(rest) - 1); break;
                case "text": Dialog().Answer(rest); break;
                case "file": Dialog().Answer(rest); break;
                case "cancel": Dialog().Cancel(); break;
                case "back": Back(); break;
                case "share": NewIntent(ShareIntent(rest, null)); break;
                case "share-text": NewIntent(ShareIntent(null, rest)); break;
                case "push":
                    Plugin.PushNotification.PushNotificationManager.Receive(Data(rest));
                    break;
                case "notice": NewIntent(Plugin.PushNotification.PushNotificationManager.NoticeIntent(Data(rest))); break;
                case "wait": Program.Settle(int.Parse(rest)); break;
                default: throw new ArgumentException("orden desconocida: " + command);
            }
        }

        static Dictionary<string, object> Data(string pairs) => pairs.Split(' ').Select(kv => kv.Split('=')).ToDictionary(kv => kv[0], kv => (object)kv[1]);

        /// <summary>The intent another app sends when it shares a file or a text with this one.</summary>
        public static Intent ShareIntent(string path, string text)
        {
            var intent = new Intent(Intent.ActionSend);
            if (path != null)
            {
                var file = Path.GetFullPath(path);
                var types = new Dictionary<string, string> { { ".pdf", "application/pdf" }, { ".jpg", "image/jpeg" }, { ".jpeg", "image/jpeg" }, { ".png", "image/png" } };
                intent.SetType(types.TryGetValue(Path.GetExtension(file).ToLowerInvariant(), out var type) ? type : "application/octet-stream");
                intent.PutExtra(Intent.ExtraStream, ContentResolver.Publish(file));
            }
            else
            {
                intent.SetType("text/plain");
                intent.PutExtra(Intent.ExtraText, text);
            }
            return intent;
        }

        void NewIntent(Intent intent)
        {
            if (!activity.Handles(intent))
            {
                // The phone offers an app only what its manifest declares.
                Screen.Log("[intent] ninguna actividad de la app acepta " + intent.Action + " " + intent.Type);
                return;
            }
            activity.PerformPause();
            activity.PerformNewIntent(intent);
            activity.PerformResume();
        }

        static Phone.Dialog Dialog()
        {
            return Dialogs.Top ?? throw new InvalidOperationException("no hay ningún diálogo abierto");
        }

        /// <summary>Every visible element of the pages shown, in screen order, with the page it is on.</summary>
        static IEnumerable<Element> Visible()
        {
            foreach (var page in Platform.ShownPages.OfType<ContentPage>())
            {
                foreach (var element in Walk(page.Content)) yield return element;
            }
        }

        static IEnumerable<Element> Walk(Element element)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) yield break;
            yield return element;
            if (element is ListView list)
            {
                // A list's header (e.g. buttons that set every row) is on the screen, and so are the
                // views inside its rows, for what a row holds that listens for taps itself.
                foreach (var e in Walk(list.Header as Element)) yield return e;
                foreach (var row in ScreenPrinter.Rows(list).Select(r => r.Item3).OfType<ViewCell>())
                {
                    foreach (var e in Walk(row.View)) yield return e;
                }
                yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var e in Walk(child)) yield return e;
            }
        }

        static bool Names(Element element, string target)
        {
            if (element.StyleId == target) return true;
            switch (element)
            {
                case Button button: return button.Text == target || ScreenPrinter.Source(button.ImageSource) == target;
                case Label label: return label.Text == target;
                case Image image: return ScreenPrinter.Source(image.Source) == target;
                case View view: return view.GestureRecognizers.Count > 0 && ScreenPrinter.Describe(view) == target;
                default: return false;
            }
        }

        static void Tap(string target)
        {
            foreach (var page in Platform.ShownPages.AsEnumerable().Reverse())
            {
                var item = page.ToolbarItems.FirstOrDefault(t => ScreenPrinter.ItemText(t) == target || t.Name == target || ScreenPrinter.Source(t.IconImageSource) == target);
                if (item != null)
                {
                    if (!item.IsEnabled) throw new InvalidOperationException(target + " está desactivado");
                    ((IMenuItemController)item).Activate();
                    return;
                }
            }
            var element = Visible().FirstOrDefault(e => Names(e, target)) ?? throw new ArgumentException("no hay nada que tocar con ese nombre: " + target);
            switch (element)
            {
                case Button button:
                    if (!button.IsEnabled) throw new InvalidOperationException(target + " está desactivado");
                    button.SendClicked();
                    return;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return;
            }
            // The touch reaches the element, or the nearest element around it, that listens for taps.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var recognizer in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) recognizer.SendTapped(view);
                    return;
                }
            }
            throw new InvalidOperationException(target + " no responde a toques");
        }

        static void SetProperty<T>(string name, Action<T> set) where T : Element
        {
            var element = Visible().OfType<T>().FirstOrDefault(e => e.StyleId == name) ?? throw new ArgumentException("no hay " + typeof(T).Name + " " + name);
            set(element);
        }

        static void Toggle(string name, string row)
        {
            if (row == "")
            {
                SetProperty<Switch>(name, s => s.IsToggled = !s.IsToggled);
                return;
            }
            var list = Walk(Visible().FirstOrDefault(e => e.StyleId == name)).OfType<ListView>().FirstOrDefault() ?? throw new ArgumentException("no hay lista " + name);
            var cell = ScreenPrinter.Rows(list).Where(r => r.Item2 >= 0).ElementAt(int.Parse(row) - 1).Item3 as ViewCell;
            var toggle = Walk(cell?.View).OfType<Switch>().FirstOrDefault() ?? throw new ArgumentException("la fila " + row + " no tiene interruptor");
            toggle.IsToggled = !toggle.IsToggled;
        }

        static void Select(string name, string value)
        {
            var element = Visible().FirstOrDefault(e => e.StyleId == name) ?? throw new ArgumentException("no hay " + name);
            if (element is Picker picker)
            {
                picker.SelectedIndex = int.TryParse(value, out var index) ? index : picker.Items.IndexOf(value);
                return;
            }
            var selected = element.GetType().GetProperty("SelectedIndex", BindingFlags.Public | BindingFlags.Instance) ?? element.GetType().GetProperty("Rating") ?? throw new ArgumentException(name + " no se puede elegir");
            selected.SetValue(element, int.Parse(value));
        }

        static void Row(string name, string which, string action)
        {
            var list = Visible().OfType<ListView>().FirstOrDefault(l => l.StyleId == name) ?? throw new ArgumentException("no hay lista " + name);
            var rows = ScreenPrinter.Rows(list).Where(r => r.Item2 >= 0);
            var row = int.TryParse(which, out var number) ? rows.ElementAt(number - 1)
                : rows.FirstOrDefault(r => ScreenPrinter.CellText(r.Item3).Contains(which)) ?? throw new ArgumentException("ninguna fila muestra " + which);
            if (action == null)
            {
                if (list.IsGroupingEnabled) list.NotifyRowTapped(row.Item1, row.Item2, row.Item3);
                else list.NotifyRowTapped(row.Item2, row.Item3);
                return;
            }
            var item = row.Item3.ContextActions.FirstOrDefault(a => a.Text == action) ?? throw new ArgumentException("la fila no tiene la acción " + action);
            ((IMenuItemController)item).Activate();
        }

        static void Refresh(string name)
        {
            var element = Visible().FirstOrDefault(e => e.StyleId == name) ?? throw new ArgumentException("no hay " + name);
            if (element is ListView list)
            {
                list.BeginRefresh();
                return;
            }
            var start = element.GetType().GetMethod("StartRefreshing") ?? throw new ArgumentException(name + " no se puede refrescar");
            start.Invoke(element, null);
        }

        static void Tab(string title)
        {
            var tabbed = Platform.ShownPages.OfType<TabbedPage>().Last();
            tabbed.CurrentPage = tabbed.Children.FirstOrDefault(c => c.Title == title) ?? throw new ArgumentException("no hay pestaña " + title);
        }

        static void Back()
        {
            if (Dialogs.Top != null)
            {
                Dialogs.Top.Cancel();
                return;
            }
            var main = Platform.Application.MainPage;
            if (main.Navigation.ModalStack.Count > 0)
            {
                main.Navigation.PopModalAsync();
                return;
            }
            var masterdetail = Platform.ShownPages.OfType<MasterDetailPage>().FirstOrDefault();
            if (masterdetail != null && masterdetail.IsPresented)
            {
                masterdetail.IsPresented = false;
                return;
            }
            var navigation = Platform.ShownPages.OfType<NavigationPage>().LastOrDefault(n => n.Navigation.NavigationStack.Count > 1);
            if (navigation != null)
            {
                navigation.PopAsync();
                return;
            }
            Screen.Log("[atrás] no hay página anterior");
        }
    }
}
