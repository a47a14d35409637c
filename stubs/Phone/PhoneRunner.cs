// Stand-in for the phone itself: starts the app on the Forms platform stand-in, shows its screen as
// text whenever it has settled, shows its dialogs (DeviceApis.IScreen) and runs a person's
// commands, one a line. Used by Program (standard input) and in-process by tests.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DeviceApis;
using Xamarin.Forms;

namespace Phone
{
    public sealed class PhoneRunner : IScreen
    {
        sealed class Dialog
        {
            public string Title, Message;
            public IList<string> Choices;
            public TaskCompletionSource<string> Answer;
        }

        readonly object outputLock = new object();
        readonly StringBuilder output = new StringBuilder();
        readonly List<Dialog> dialogs = new List<Dialog>();
        readonly HashSet<NavigationPage> hooked = new HashSet<NavigationPage>();
        List<Page> appeared = new List<Page>();
        Dialog shown;
        string printed;
        string loading;
        MainLoop loop;
        ScreenText screen;

        public static PhoneRunner Current { get; private set; }

        /// <summary>The phone's data folder: LocalApplicationData/phone (XDG_DATA_HOME picks a fresh phone).</summary>
        public static string DataFolder =>
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "phone");

        /// <summary>Quiet time (ms) with no work queued before the app counts as settled
        /// (PHONE_QUIET_MS, default 1200).</summary>
        public int QuietMs { get; set; } =
            int.TryParse(Environment.GetEnvironmentVariable("PHONE_QUIET_MS"), out var ms) ? ms : 1200;

        /// <summary>Dialog answers used before asking for a line: each dialog takes the next one.</summary>
        public Queue<string> Answers { get; } = new Queue<string>();

        /// <summary>When set, every printed line also goes to this writer as it is printed.</summary>
        public TextWriter Echo { get; set; }

        public Application App { get; private set; }
        public bool IsOff { get; private set; }
        public bool DialogOpen { get { lock (dialogs) return dialogs.Count > 0; } }

        /// <summary>The last screen drawn (without dialogs) and its numbered elements.</summary>
        public string Screen => screen?.Text ?? "";
        public IReadOnlyList<Target> Targets => screen?.Targets ?? new List<Target>();

        /// <summary>Everything printed since the phone started.</summary>
        public string Transcript { get { lock (outputLock) return output.ToString(); } }

        /// <summary>
        /// Starts the platform (once per process) and a new App on a fresh main loop; the previous
        /// phone, if any, is switched off. dataHome, when given, becomes XDG_DATA_HOME (a fresh
        /// phone: its secure storage, screenshots, downloads). Returns once the app has settled;
        /// Transcript holds the first screen (or the first dialog).
        /// </summary>
        public static PhoneRunner Start(string dataHome = null, TextWriter echo = null)
        {
            if (dataHome != null) Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            PhonePlatform.Init();
            AppGlue.Init();
            Current?.Off();
            var phone = new PhoneRunner { Echo = echo };
            Current = phone;
            DeviceApis.Screen.Current = phone;
            phone.loop = new MainLoop {
                OnError = e => phone.Print("! error: " + OneLine(e)),
                OnIdle = phone.UpdateAppearing
            };
            MainLoop.Current = phone.loop;
            phone.loop.Post(_ => {
                phone.App = AppGlue.CreateApp();
                phone.App.DescendantAdded += (s, e) => phone.Hook(e.Element as NavigationPage);
                phone.App.SendStart();
                phone.UpdateAppearing();
            }, null);
            phone.Settle();
            return phone;
        }

        public static string OneLine(Exception e)
        {
            while (e is AggregateException || e is System.Reflection.TargetInvocationException) {
                if (e.InnerException == null) break;
                e = e.InnerException;
            }
            var at = e.StackTrace?.Split('\n').Select(l => l.Trim()).FirstOrDefault(l => l.Contains("TelraRo") || l.Contains("UniMvvm"));
            return ScreenText.Short(e.GetType().Name + ": " + e.Message + (at == null ? "" : " " + at), 300);
        }

        public void Print(string text)
        {
            lock (outputLock) {
                output.AppendLine(text);
                Echo?.WriteLine(text);
                Echo?.Flush();
            }
        }

        /// <summary>
        /// Runs one line as the person's input: the answer to the open dialog, or else a command.
        /// Waits until the app has settled (or a dialog waits) and returns what was printed meanwhile.
        /// </summary>
        public string Send(string line)
        {
            int start;
            lock (outputLock) start = output.Length;
            line = (line ?? "").TrimEnd('\r', '\n');
            if (IsOff) {
                Print("! the phone is off");
            } else {
                Dialog open;
                lock (dialogs) open = dialogs.FirstOrDefault();
                if (open != null) {
                    Print("> " + line);
                    Answer(open, line);
                    Settle();
                } else {
                    TimeSpan? wait = null;
                    var cmd = line.Trim();
                    if (cmd == "wait" || cmd.StartsWith("wait ")) {
                        Print("> " + cmd);
                        var arg = cmd.Substring(4).Trim();
                        if (double.TryParse(arg.Length == 0 ? "1" : arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var secs)) wait = TimeSpan.FromSeconds(secs);
                        else Print("! wait: seconds expected");
                    } else if (cmd.Length > 0) {
                        loop.Post(_ => Command(cmd), null);
                    }
                    Settle(wait);
                }
            }
            lock (outputLock) return output.ToString(start, output.Length - start);
        }

        /// <summary>Sends each line in turn; returns all that was printed.</summary>
        public string Run(params string[] lines) => string.Concat(lines.Select(Send));

        void Settle(TimeSpan? atLeast = null)
        {
            while (!IsOff) {
                loop.RunUntilSettled(QuietMs, () => DialogOpen, atLeast);
                atLeast = null;
                if (IsOff) return;
                Dialog open;
                lock (dialogs) open = dialogs.FirstOrDefault();
                if (open == null) break;
                if (open != shown) {
                    shown = open;
                    DrawScreen(true);
                    ShowDialog(open);
                }
                if (Answers.Count == 0) return;
                var answer = Answers.Dequeue();
                Print("> " + answer);
                Answer(open, answer);
            }
            if (IsOff) return;
            DrawScreen(false);
        }

        void DrawScreen(bool onlyIfChanged)
        {
            // Drawing builds list cells: any work they start belongs to the main loop.
            var old = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(loop);
            try {
                screen = ScreenText.Render(App, loading == null ? null : "(loading: " + loading + ")");
            } catch (Exception e) {
                Print("! screen: " + OneLine(e));
                return;
            } finally {
                SynchronizationContext.SetSynchronizationContext(old);
            }
            if (onlyIfChanged && screen.Text == printed) return;
            printed = screen.Text;
            Print(screen.Text.TrimEnd());
        }

        void ShowDialog(Dialog d)
        {
            var sb = new StringBuilder("-- dialog" + (string.IsNullOrEmpty(d.Title) ? "" : ": " + d.Title) + " --\n");
            if (!string.IsNullOrEmpty(d.Message)) sb.Append(d.Message.Trim()).Append('\n');
            if (d.Choices == null) sb.Append("(type the text; an empty line cancels)");
            else sb.Append(string.Join("  ", d.Choices.Select((c, i) => (i + 1) + "." + c)));
            Print(sb.ToString());
        }

        void Answer(Dialog d, string line)
        {
            string value = line;
            if (d.Choices != null) {
                var t = line.Trim();
                value = d.Choices.FirstOrDefault(c => string.Equals(c?.Trim(), t, StringComparison.OrdinalIgnoreCase));
                if (value == null && int.TryParse(t, out var n) && n >= 1 && n <= d.Choices.Count) value = d.Choices[n - 1];
                if (value == null && d.Choices.Count > 0 && (t.Equals("yes", StringComparison.OrdinalIgnoreCase) || t.Equals("y", StringComparison.OrdinalIgnoreCase))) value = d.Choices[0];
                if (value == null && d.Choices.Count > 1 && (t.Equals("no", StringComparison.OrdinalIgnoreCase) || t.Equals("n", StringComparison.OrdinalIgnoreCase))) value = d.Choices[d.Choices.Count - 1];
                if (value == null) {
                    Print("! answer with one of: " + string.Join(", ", d.Choices.Select((c, i) => (i + 1) + "." + c)));
                    return;
                }
            }
            lock (dialogs) dialogs.Remove(d);
            shown = null;
            loop.Post(_ => d.Answer.TrySetResult(value), null);
        }

        Task<string> IScreen.AskAsync(string title, string message, IList<string> choices)
        {
            var d = new Dialog {
                Title = title, Message = message, Choices = choices?.ToList(),
                Answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously)
            };
            lock (dialogs) dialogs.Add(d);
            loop?.Post(_ => { }, null);
            return d.Answer.Task;
        }

        void IScreen.ShowLoading(string title) => loading = title ?? "";

        void IScreen.HideLoading() => loading = null;

        /// <summary>The app closed itself: the phone stops.</summary>
        public void Quit()
        {
            if (IsOff) return;
            Print("[app closed]");
            Off();
        }

        void Off()
        {
            IsOff = true;
            loop?.Stop();
            if (DeviceApis.Screen.Current == this) DeviceApis.Screen.Current = null;
            lock (dialogs) dialogs.Clear();
        }

        void Hook(NavigationPage nav)
        {
            if (nav == null || !hooked.Add(nav)) return;
            nav.Pushed += (s, e) => UpdateAppearing();
            nav.Popped += (s, e) => UpdateAppearing();
            nav.PoppedToRoot += (s, e) => UpdateAppearing();
        }

        /// <summary>What the platform renderers do: the pages now on screen appear, the ones that
        /// left disappear (outermost first for appearing, innermost first for leaving).</summary>
        void UpdateAppearing()
        {
            if (App == null || IsOff) return;
            var chain = ScreenText.VisibleChain(App);
            foreach (var nav in chain.OfType<NavigationPage>()) Hook(nav);
            var before = appeared;
            appeared = chain;
            foreach (var page in before.AsEnumerable().Reverse().Where(p => !chain.Contains(p))) {
                try { page.SendDisappearing(); } catch (Exception e) { Print("! error: " + OneLine(e)); }
            }
            foreach (var page in chain.Where(p => !before.Contains(p))) {
                try { page.SendAppearing(); } catch (Exception e) { Print("! error: " + OneLine(e)); }
            }
            if (chain.Count > 0) LoadWebViews(chain[chain.Count - 1]);
        }

        /// <summary>A web view on screen whose Source the app set loads it: Navigating, Navigated.</summary>
        void LoadWebViews(Element e)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            if (e is WebView web) {
                var url = (web.Source as UrlWebViewSource)?.Url;
                if (url != null && url != (string)web.GetValue(LoadedUrl)) {
                    web.SetValue(LoadedUrl, url);
                    try { Navigate(web, url); } catch (Exception ex) { Print("! error: " + OneLine(ex)); }
                }
                return;
            }
            foreach (var child in e.LogicalChildren.ToList()) LoadWebViews(child);
        }

        static readonly BindableProperty LoadedUrl =
            BindableProperty.CreateAttached("PhoneLoadedUrl", typeof(string), typeof(PhoneRunner), null);

        // ---- commands (run on the main loop) ----

        Target Find(string number, params string[] kinds)
        {
            if (!int.TryParse(number, out var n) || screen == null || n < 1 || n > screen.Targets.Count) {
                Print("! no element [" + number + "] on this screen");
                return null;
            }
            var t = screen.Targets[n - 1];
            if (kinds.Length > 0 && !kinds.Contains(t.Kind)) {
                Print("! [" + n + "] is a " + t.Kind + ", not " + string.Join("/", kinds));
                return null;
            }
            return t;
        }

        void Command(string line)
        {
            Print("> " + line);
            var parts = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var name = parts[0].ToLowerInvariant();
            var arg1 = parts.Length > 1 ? parts[1] : "";
            var rest = parts.Length > 2 ? parts[2] : "";
            switch (name) {
                case "show":
                    return;
                case "quit":
                    Off();
                    return;
                case "tap": {
                    var t = Find(arg1);
                    if (t != null) Tap(t);
                    return;
                }
                case "type": {
                    var t = Find(arg1, "entry", "web");
                    if (t == null) return;
                    if (t.Element is InputView input) input.Text = rest;
                    else Navigate((WebView)t.Element, rest.Trim());
                    return;
                }
                case "enter": {
                    var t = Find(arg1, "entry");
                    if (t == null) return;
                    ((Entry)t.Element).SendCompleted();
                    return;
                }
                case "pick": {
                    var t = Find(arg1, "picker");
                    if (t == null) return;
                    var picker = (Picker)t.Element;
                    var choice = (rest + "").Trim();
                    var index = int.TryParse(choice, out var i) ? i - 1
                        : picker.Items.ToList().FindIndex(s => string.Equals(s, choice, StringComparison.OrdinalIgnoreCase));
                    if (index < 0 || index >= picker.Items.Count) Print("! pick " + arg1 + ": item 1.." + picker.Items.Count + " or its text");
                    else picker.SelectedIndex = index;
                    return;
                }
                case "link": {
                    var t = Find(arg1, "html");
                    if (t == null) return;
                    var label = (Label)t.Element;
                    var links = (IList<KeyValuePair<string, string>>)label.GetType().GetMethod("GetLinks").Invoke(label, null);
                    var word = rest.Trim();
                    var link = links.FirstOrDefault(l => string.Equals(l.Key.Trim(), word, StringComparison.OrdinalIgnoreCase));
                    if (link.Value == null) link = links.FirstOrDefault(l => string.Equals(l.Value, word, StringComparison.OrdinalIgnoreCase));
                    if (link.Value == null) link = links.FirstOrDefault(l => string.Equals(l.Key.Trim().TrimStart('#', '@'), word.TrimStart('#', '@'), StringComparison.OrdinalIgnoreCase));
                    if (link.Value == null) {
                        Print("! link " + arg1 + ": no link \"" + word + "\"");
                        return;
                    }
                    label.GetType().GetMethod("SendNavigated", new[] { typeof(string) }).Invoke(label, new object[] { link.Value });
                    return;
                }
                case "tab": {
                    var multi = screen?.Chain.LastOrDefault(p => p is TabbedPage || p is CarouselPage);
                    if (multi == null) {
                        Print("! no tabs on this screen");
                        return;
                    }
                    var children = multi is TabbedPage tp ? tp.Children.ToList() : ((CarouselPage)multi).Children.Cast<Page>().ToList();
                    if (!int.TryParse(arg1, out var n) || n < 1 || n > children.Count) {
                        Print("! tab 1.." + children.Count);
                        return;
                    }
                    if (multi is TabbedPage tabs) tabs.CurrentPage = children[n - 1];
                    else ((CarouselPage)multi).CurrentPage = (ContentPage)children[n - 1];
                    return;
                }
                case "back": {
                    var chain = ScreenText.VisibleChain(App);
                    var modal = App.MainPage?.Navigation.ModalStack.Count > 0;
                    if (chain.Count > 0 && chain[0].SendBackButtonPressed()) return;
                    if (modal) App.MainPage.Navigation.PopModalAsync();
                    else Print("! back: nothing to go back to");
                    return;
                }
                case "open": {
                    var args = (rest.Length == 0 ? new string[0] : rest.Split(' ', StringSplitOptions.RemoveEmptyEntries)).Select(Arg).ToArray();
                    AppGlue.Open(arg1, args);
                    return;
                }
                case "refresh":
                case "scroll": {
                    // A pull on the list of row N, or a scroll that takes rows 1..N off the screen.
                    var t = Find(arg1, "row");
                    if (t == null) return;
                    var list = (ListView)t.Owner;
                    var controller = (IListViewController)list;
                    if (name == "refresh") {
                        if (list.IsPullToRefreshEnabled) controller.SendRefreshing();
                        else Print("! that list cannot be refreshed");
                        return;
                    }
                    var cells = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                    for (var i = 0; i <= t.Index; i++) controller.SendCellDisappearing(cells[i]);
                    return;
                }
                case "applink":
                    if (!Uri.TryCreate(arg1, UriKind.Absolute, out var uri)) {
                        Print("! applink: an absolute URL expected");
                        return;
                    }
                    App.SendOnAppLinkRequestReceived(uri);
                    return;
                default:
                    Print("! unknown command: " + name + " (tap, type, enter, pick, link, tab, back, refresh, scroll, open, applink, wait, show, quit)");
                    return;
            }
        }

        static object Arg(string a)
        {
            if (long.TryParse(a, NumberStyles.Integer, CultureInfo.InvariantCulture, out var l)) return l;
            if (a.Equals("true", StringComparison.OrdinalIgnoreCase)) return true;
            if (a.Equals("false", StringComparison.OrdinalIgnoreCase)) return false;
            if (a.StartsWith("uri:", StringComparison.OrdinalIgnoreCase)) return new Uri(a.Substring(4));
            return a;
        }

        void Tap(Target t)
        {
            switch (t.Kind) {
                case "toolbar":
                    ((IMenuItemController)t.Element).Activate();
                    break;
                case "button":
                    var button = (Button)t.Element;
                    if (button.IsEnabled) button.SendClicked();
                    else Print("! the button is disabled");
                    break;
                case "tap":
                    foreach (var g in ((View)t.Element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped((View)t.Element);
                    break;
                case "span":
                    foreach (var g in ((Span)t.Element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped((View)t.Owner);
                    break;
                case "row":
                    var list = (ListView)t.Owner;
                    list.NotifyRowTapped(t.Index, ((ITemplatedItemsView<Cell>)list).TemplatedItems[t.Index]);
                    break;
                case "pin":
                    AppGlue.ClickPin(t.Owner, t.Element);
                    break;
                case "tool":
                    t.Owner.GetType().GetMethod("RaiseToolbarItemSelected").Invoke(t.Owner, new[] { t.Element });
                    break;
                default:
                    Print("! [" + t.Number + "] is a " + t.Kind + ": use " + (t.Kind == "html" ? "link N WORD" : t.Kind == "picker" ? "pick N ITEM" : "type N TEXT"));
                    break;
            }
        }

        /// <summary>What a web view does when a page is asked for: Navigating (which may cancel),
        /// then the load, then Navigated.</summary>
        void Navigate(WebView web, string url)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            web.SendNavigating(navigating);
            if (navigating.Cancel) return;
            web.SetValue(LoadedUrl, url);
            if ((web.Source as UrlWebViewSource)?.Url != url) web.Source = source;
            // Reports Success without fetching anything, whereas a Xamarin.Forms WebView loads the
            // page and can report Failure, Timeout or Cancel.
            web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, WebNavigationResult.Success));
        }
    }
}
