// Stand-in for the phone's screen drawing (the platform renderers): the visible page as text lines,
// each element a person can use numbered [N]; the numbers are what the commands refer to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Xamarin.Forms;

namespace Phone
{
    /// <summary>One numbered element: what it is and what it acts on.</summary>
    public sealed class Target
    {
        public int Number;
        public string Kind;       // toolbar, button, tap, span, entry, picker, html, row, pin, web, tool
        public object Element;    // the element (or toolbar item, pin, editor tool)
        public object Owner;      // the list of a row, the label of a span, the map of a pin, the editor of a tool
        public int Index;         // a row's index
    }

    public sealed class ScreenText
    {
        const int MaxText = 90;

        readonly StringBuilder sb = new StringBuilder();
        public List<Target> Targets { get; } = new List<Target>();
        public List<Page> Chain { get; } = new List<Page>();
        public string Text => sb.ToString();

        /// <summary>The pages on screen, outermost first: main page (or top modal), then the current
        /// page of each navigation, tabbed or carousel page.</summary>
        public static List<Page> VisibleChain(Application app)
        {
            var chain = new List<Page>();
            var page = app?.MainPage;
            var modal = page?.Navigation?.ModalStack;
            if (modal != null && modal.Count > 0) page = modal[modal.Count - 1];
            while (page != null && !chain.Contains(page)) {
                chain.Add(page);
                page = page switch {
                    NavigationPage n => n.CurrentPage,
                    TabbedPage t => t.CurrentPage,
                    CarouselPage c => c.CurrentPage,
                    _ => null
                };
            }
            return chain;
        }

        public static ScreenText Render(Application app, string notes)
        {
            var s = new ScreenText();
            s.Chain.AddRange(VisibleChain(app));
            s.Draw(notes);
            return s;
        }

        public static string Short(string text, int max = MaxText)
        {
            if (text == null) return "";
            text = string.Join(" ", text.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries));
            return text.Length > max ? text.Substring(0, max - 1) + "…" : text;
        }

        static string Q(string text, int max = MaxText) => "\"" + Short(text, max) + "\"";

        int Add(string kind, object element, object owner = null, int index = 0)
        {
            var t = new Target { Number = Targets.Count + 1, Kind = kind, Element = element, Owner = owner, Index = index };
            Targets.Add(t);
            return t.Number;
        }

        void Line(int depth, string text) => sb.Append(' ', depth * 2).AppendLine(text);

        void Draw(string notes)
        {
            if (Chain.Count == 0) {
                sb.AppendLine("== (no page) ==");
                return;
            }
            var leaf = Chain[Chain.Count - 1];
            var title = Chain.AsEnumerable().Reverse().Select(p => p.Title).FirstOrDefault(t => !string.IsNullOrWhiteSpace(t));
            var back = Chain.OfType<NavigationPage>().Any(n => n.Navigation.NavigationStack.Count > 1)
                       || (Chain[0].Navigation?.ModalStack?.Count ?? 0) > 0;
            sb.AppendLine("== " + leaf.GetType().Name + (title == null ? "" : " " + Q(title, 40)) + (back ? " (back)" : "") + " ==");
            if (!string.IsNullOrEmpty(notes)) sb.AppendLine(notes);
            foreach (var multi in Chain.Where(p => p is TabbedPage || p is CarouselPage)) {
                var children = ((IEnumerable)multi.GetType().GetProperty("Children").GetValue(multi)).Cast<Page>().ToList();
                var current = multi is TabbedPage tp ? tp.CurrentPage : ((CarouselPage)multi).CurrentPage;
                sb.AppendLine((multi is TabbedPage ? "tabs: " : "pages: ") + string.Join("  ", children.Select((c, i) =>
                    (i + 1) + (string.IsNullOrEmpty(c.Title) ? "" : "." + Short(c.Title, 30)) + (c == current ? "*" : ""))));
            }
            var tools = Chain.SelectMany(p => p.ToolbarItems).Distinct().ToList();
            if (tools.Count > 0) {
                sb.AppendLine("toolbar: " + string.Join("  ", tools.Select(t => "[" + Add("toolbar", t) + "] " + (string.IsNullOrEmpty(t.Text) ? ImageText(t.IconImageSource) : Short(t.Text, 30)))));
            }
            if (leaf is ContentPage cp) Walk(cp.Content, 0);
        }

        static List<TapGestureRecognizer> Taps(IEnumerable<IGestureRecognizer> recognizers) =>
            recognizers?.OfType<TapGestureRecognizer>().ToList() ?? new List<TapGestureRecognizer>();

        static string TapMark(List<TapGestureRecognizer> taps) =>
            taps.Any(t => t.NumberOfTapsRequired > 1) ? " (double tap)" : "";

        static object Prop(object o, string name) => o?.GetType().GetProperty(name)?.GetValue(o);

        static string ImageText(ImageSource source)
        {
            switch (source) {
                case null: return "(none)";
                case FileImageSource f: return Short(System.IO.Path.GetFileName(f.File), 50);
                case UriImageSource u: return Short(u.Uri == null ? "" : u.Uri.Segments.LastOrDefault()?.Trim('/') ?? u.Uri.ToString(), 50);
                default: return "(" + source.GetType().Name + ")";
            }
        }

        static string TextOf(Label label)
        {
            if (label.FormattedText != null) return string.Concat(label.FormattedText.Spans.Select(s => s.Text));
            return label.Text;
        }

        void Walk(Element e, int depth)
        {
            if (e == null) return;
            if (e is VisualElement ve && !ve.IsVisible) return;
            var typeName = e.GetType().Name;
            var view = e as View;
            var taps = Taps(view?.GestureRecognizers);
            switch (typeName) {
                case "HtmlLabel":
                    Html((Label)e, depth);
                    return;
                case "AdControlView":
                    Line(depth, "[ad]");
                    return;
                case "Map":
                    MapPins(e, depth);
                    return;
                case "SfImageEditor":
                    Editor(e, depth);
                    return;
                case "VideoView":
                    Line(depth, "video: " + Short(Prop(e, "Source")?.ToString(), 60));
                    return;
            }
            switch (e) {
                case Label label: {
                    var text = TextOf(label);
                    var tappableSpans = label.FormattedText?.Spans.Where(s => Taps(s.GestureRecognizers).Count > 0).ToList();
                    if (taps.Count > 0) Line(depth, "[" + Add("tap", label) + "] " + Q(text) + TapMark(taps));
                    else if (!string.IsNullOrWhiteSpace(text)) Line(depth, Q(text));
                    if (tappableSpans != null) {
                        foreach (var span in tappableSpans) Line(depth + 1, "[" + Add("span", span, label) + "] " + Q(span.Text, 40));
                    }
                    return;
                }
                case Entry entry:
                    Line(depth, "[" + Add("entry", entry) + "] entry " + Q(entry.Placeholder, 40) + ": " +
                        (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : Short(entry.Text)));
                    return;
                case Button button:
                    Line(depth, "[" + Add("button", button) + "] button " + Q(button.Text, 50) + (button.IsEnabled ? "" : " (disabled)"));
                    return;
                case Image image: {
                    var source = ImageText(image.Source);
                    if (taps.Count > 0) Line(depth, "[" + Add("tap", image) + "] image " + source + TapMark(taps));
                    else if (image.Source is UriImageSource) Line(depth, "image " + source);
                    return;
                }
                case Picker picker:
                    Line(depth, "[" + Add("picker", picker) + "] picker " + Q(picker.Title, 40) + ": " + string.Join(" | ",
                        picker.Items.Select((t, i) => (i + 1) + "." + Short(t, 30) + (i == picker.SelectedIndex ? "*" : ""))));
                    return;
                case WebView web:
                    Line(depth, "[" + Add("web", web) + "] web: " + (web.Source is UrlWebViewSource u ? Short(u.Url, 80) : web.Source == null ? "(blank)" : "(html)"));
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning) Line(depth, "(busy)");
                    return;
                case ListView list:
                    Rows(list, depth);
                    return;
                case BoxView _:
                    return;
            }
            if (taps.Count > 0) {
                Line(depth, "[" + Add("tap", e) + "] tap area" + TapMark(taps) + ": " + Summary(e));
                depth++;
            }
            switch (e) {
                case ScrollView scroll:
                    Walk(scroll.Content, depth);
                    break;
                case ContentView content:
                    Walk(content.Content, depth);
                    break;
                case Layout<View> layout:
                    foreach (var child in layout.Children.ToList()) Walk(child, depth);
                    break;
                case Layout other:
                    foreach (var child in other.Children.OfType<Element>().ToList()) Walk(child, depth);
                    break;
            }
        }

        /// <summary>What a tap area shows: its first text, else its first picture.</summary>
        static string Summary(Element e) => Find(e, true) ?? Find(e, false);

        static string Find(Element e, bool text)
        {
            if (e is VisualElement ve && !ve.IsVisible) return null;
            switch (e) {
                case Label l when text && !string.IsNullOrWhiteSpace(TextOf(l)): return Q(TextOf(l), 40);
                case Button b when text: return Q(b.Text, 40);
                case Image i when !text: return ImageText(i.Source);
            }
            return e.LogicalChildren.Select(c => Find(c, text)).FirstOrDefault(t => t != null);
        }

        void Html(Label label, int depth)
        {
            var links = (IList<KeyValuePair<string, string>>)label.GetType().GetMethod("GetLinks")?.Invoke(label, null);
            var text = (string)Prop(label, "PlainText") ?? label.Text;
            if (links == null || links.Count == 0) {
                if (!string.IsNullOrWhiteSpace(text)) Line(depth, Q(text));
                return;
            }
            Line(depth, "[" + Add("html", label) + "] links: " + Short(text, 200));
        }

        void MapPins(object map, int depth)
        {
            Line(depth, "map:");
            var pins = (Prop(map, "Pins") as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            foreach (var pin in pins) {
                var address = Prop(pin, "Address") as string;
                Line(depth + 1, "[" + Add("pin", pin, map) + "] pin " + Q(Prop(pin, "Label") as string, 50) +
                    (string.IsNullOrEmpty(address) ? "" : " " + Short(address, 40)));
            }
        }

        void Editor(object editor, int depth)
        {
            Line(depth, "image editor: " + ImageText(Prop(editor, "Source") as ImageSource));
            var items = (Prop(Prop(editor, "ToolbarSettings"), "ToolbarItems") as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>();
            foreach (var item in items.Where(i => Prop(i, "IsVisible") as bool? != false)) {
                Line(depth + 1, "[" + Add("tool", item, editor) + "] tool " + Q((Prop(item, "Text") ?? Prop(item, "Name")) as string, 30));
            }
        }

        /// <summary>Rows are the list's own templated cells (what the platform would show, each
        /// parented to the list with its item as binding context); header and footer around them.</summary>
        void Rows(ListView lv, int depth)
        {
            if (lv.IsRefreshing) Line(depth, "(refreshing)");
            if (lv.HeaderElement is Element header) Walk(header, depth);
            var items = lv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var cells = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
            // Every item gets a row and a cell here, unlike Android's list view, which creates
            // cells only for the rows scrolled into view.
            for (int i = 0; i < items.Count; i++) {
                Line(depth, "[" + Add("row", lv, lv, i) + "] row " + (i + 1) + (Equals(lv.SelectedItem, items[i]) ? " (selected)" : "") + ":");
                try {
                    Cell(cells[i], depth + 1);
                } catch (Exception ex) {
                    Line(depth + 1, "! " + PhoneRunner.OneLine(ex));
                }
            }
            if (lv.FooterElement is Element footer) Walk(footer, depth);
        }

        void Cell(Cell cell, int depth)
        {
            if (cell is ViewCell vc) Walk(vc.View, depth);
        }
    }
}
