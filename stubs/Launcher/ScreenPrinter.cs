// The phone's screen as text: the page in front (and the side menu when it is open) with its
// title, tabs, toolbar items, visible labels, entries, buttons, switches, ratings, charts, tappable
// images and list rows, each with its x:Name or text; then the open dialogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Phone;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Launcher
{
    class ScreenPrinter
    {
        string last;

        public void PrintIfChanged()
        {
            var text = Render();
            if (text != last)
            {
                Console.Write(text);
                last = text;
            }
        }

        public static string Render()
        {
            var sb = new StringBuilder("--- pantalla ---\n");
            foreach (var page in Platform.ShownPages)
            {
                switch (page)
                {
                    case TabbedPage tabbed:
                        sb.Append("[pestañas] ").Append(string.IsNullOrEmpty(tabbed.Title) ? "" : tabbed.Title + ": ")
                          .Append(string.Join(" | ", tabbed.Children.Select(c => c == tabbed.CurrentPage ? "*" + c.Title : c.Title))).Append('\n');
                        if (tabbed.ToolbarItems.Count > 0)
                        {
                            sb.Append("[barra] ").Append(string.Join(" | ", tabbed.ToolbarItems.Select(ItemText))).Append('\n');
                        }
                        break;
                    case ContentPage content:
                        sb.Append("== ").Append(page.GetType().Name).Append(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title).Append(" ==\n");
                        if (page.ToolbarItems.Count > 0)
                        {
                            sb.Append("[barra] ").Append(string.Join(" | ", page.ToolbarItems.Select(ItemText))).Append('\n');
                        }
                        Print(content.Content, sb);
                        break;
                }
            }
            foreach (var dialog in Dialogs.Open)
            {
                sb.Append("[").Append(dialog.Kind).Append("] ").Append(dialog.Title);
                if (!string.IsNullOrEmpty(dialog.Message)) sb.Append(string.IsNullOrEmpty(dialog.Title) ? "" : ": ").Append(dialog.Message.Replace("\r\n", " / ").Replace("\n", " / "));
                if (dialog.Text != null) sb.Append(" «").Append(dialog.Text).Append("»");
                sb.Append('\n');
                for (int i = 0; i < dialog.Options.Count; i++) sb.Append("  ").Append(i + 1).Append(") ").Append(dialog.Options[i]).Append('\n');
            }
            return sb.ToString();
        }

        public static string ItemText(ToolbarItem item)
        {
            var text = !string.IsNullOrEmpty(item.Text) ? item.Text : !string.IsNullOrEmpty(item.Name) ? item.Name : Source(item.IconImageSource);
            return item.IsEnabled ? text : text + " (desactivado)";
        }

        public static string Source(ImageSource source)
        {
            return source is FileImageSource file ? file.File : source?.ToString() ?? "";
        }

        static void Print(Element element, StringBuilder sb)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible) return;
            string name = string.IsNullOrEmpty(element.StyleId) ? "" : " " + element.StyleId;
            string tap = HasTap(element) ? " (tocar)" : "";
            switch (element)
            {
                case Label label:
                    var text = label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
                    if (!string.IsNullOrEmpty(text) || name != "") sb.Append("label").Append(name).Append(": ").Append(OneLine(text)).Append(tap).Append('\n');
                    return;
                case Entry entry:
                    var typed = entry.IsPassword && entry.Text != null ? new string('•', entry.Text.Length) : entry.Text;
                    sb.Append("entry").Append(name).Append(": «").Append(typed).Append("»").Append(Hint(entry.Placeholder)).Append('\n');
                    return;
                case Editor editor:
                    sb.Append("editor").Append(name).Append(": «").Append(OneLine(editor.Text)).Append("»").Append(Hint(editor.Placeholder)).Append('\n');
                    return;
                case SearchBar search:
                    sb.Append("search").Append(name).Append(": «").Append(search.Text).Append("»").Append(Hint(search.Placeholder)).Append('\n');
                    return;
                case Button button:
                    sb.Append("button").Append(name).Append(": ").Append(!string.IsNullOrEmpty(button.Text) ? button.Text : Source(button.ImageSource)).Append(button.IsEnabled ? "" : " (desactivado)").Append('\n');
                    return;
                case Switch toggle:
                    sb.Append("switch").Append(name).Append(": ").Append(toggle.IsToggled ? "sí" : "no").Append('\n');
                    return;
                case Picker picker:
                    sb.Append("picker").Append(name).Append(": ").Append(picker.SelectedItem).Append('\n');
                    return;
                case DatePicker date:
                    sb.Append("date").Append(name).Append(": ").Append(date.Date.ToString("dd/MM/yyyy")).Append('\n');
                    return;
                case Image image:
                    if (tap != "" || name != "") sb.Append("image").Append(name).Append(": ").Append(Source(image.Source)).Append(tap).Append('\n');
                    return;
                case WebView web:
                    sb.Append("web").Append(name).Append(": ").Append(web.Source is HtmlWebViewSource html ? OneLine(html.Html) : (web.Source as UrlWebViewSource)?.Url).Append('\n');
                    return;
                case ListView list:
                    PrintList(list, name, sb);
                    return;
                case ContentView chart when chart.GetType().GetProperty("Series")?.GetValue(chart) is IEnumerable series:
                    // A chart's data, each series as its points "x y"; its content (a centre view) follows.
                    foreach (var s in series)
                    {
                        string Point(object item, string path) => item.GetType().GetProperty((string)s.GetType().GetProperty(path).GetValue(s))?.GetValue(item)?.ToString();
                        var points = (s.GetType().GetProperty("ItemsSource").GetValue(s) as IEnumerable)?.Cast<object>().Select(i => Point(i, "XBindingPath") + " " + Point(i, "YBindingPath"));
                        sb.Append("chart").Append(name).Append(": ").Append(points == null ? "" : string.Join(" · ", points)).Append('\n');
                    }
                    break;
                case ContentView rating when rating.GetType().GetProperty("Rating") != null:
                    // The app's rating controls (a row of pies or numbers): the value chosen.
                    sb.Append("rating").Append(name).Append(": ").Append(rating.GetType().GetProperty("Rating").GetValue(rating)).Append('\n');
                    return;
                case BoxView box when box.WidthRequest >= 8 && box.HeightRequest >= 8:
                    // A badge (a coloured dot), e.g. new messages.
                    sb.Append("badge").Append(name).Append(": ●").Append(box.BackgroundColor == Color.Red ? " (rojo)" : "").Append('\n');
                    return;
            }
            if (tap != "")
            {
                // A tappable area is shown by its name, or by the first image or text inside it.
                sb.Append("area").Append(name != "" ? name : " " + Describe(element)).Append(tap).Append('\n');
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Print(child, sb);
            }
        }

        static void PrintList(ListView list, string name, StringBuilder sb)
        {
            sb.Append("list").Append(name).Append(":\n");
            if (list.Header is View header) Print(header, sb);
            int number = 1;
            foreach (var row in Rows(list))
            {
                if (row.Item2 < 0)
                {
                    sb.Append("  [").Append(CellText(row.Item3)).Append("]\n");
                    continue;
                }
                var text = CellText(row.Item3);
                var actions = row.Item3.ContextActions.Count > 0 ? "  {" + string.Join(", ", row.Item3.ContextActions.Select(a => a.Text)) + "}" : "";
                sb.Append("  ").Append(number++).Append(") ").Append(text == "" ? "—" : text).Append(actions).Append('\n');
            }
        }

        /// <summary>The list's rows as (group, index in group, cell); a group header has index -1.</summary>
        public static IEnumerable<Tuple<int, int, Cell>> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                for (int i = 0; i < items.Count; i++) yield return Tuple.Create(0, i, items[i]);
                yield break;
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                yield return Tuple.Create(g, -1, group.HeaderContent);
                for (int i = 0; i < group.Count; i++) yield return Tuple.Create(g, i, group[i]);
            }
        }

        public static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text:
                    return string.Join(" · ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case ViewCell view:
                    var sb = new StringBuilder();
                    Print(view.View, sb);
                    return string.Join(" · ", sb.ToString().Split('\n').Where(l => l != "").Select(l => l.StartsWith("label") || l.StartsWith("badge") ? l.Substring(l.IndexOf(": ") + 2) : l));
                default:
                    return cell?.ToString() ?? "";
            }
        }

        /// <summary>The first image source or label text inside an element.</summary>
        public static string Describe(Element element)
        {
            switch (element)
            {
                case Image image: return Source(image.Source);
                case Label label: return label.Text;
            }
            return ((IElementController)element).LogicalChildren.Select(Describe).FirstOrDefault(d => !string.IsNullOrEmpty(d)) ?? "";
        }

        static bool HasTap(Element element)
        {
            return element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
        }

        static string Hint(string placeholder) => string.IsNullOrEmpty(placeholder) ? "" : " (" + placeholder + ")";

        static string OneLine(string text) => text?.Replace("\r\n", " / ").Replace("\n", " / ");
    }
}
