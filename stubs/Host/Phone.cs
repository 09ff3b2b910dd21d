// Stand-in for the phone itself (the platform head that launches the shared app): one UI thread,
// the app's lifecycle (start, appearing/disappearing, back button, sleep), and the person's input
// as typed commands, each answered with the screen once the work it started has settled.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace SaisieFrais.Host
{
    public sealed class Phone : IDisposable
    {
        static readonly object setup = new();
        readonly UiThread ui;
        readonly HostDialogs dialogs;
        readonly List<(string text, Dialog dialog)> log = new();
        int printed;
        List<Page> shownChain = new();
        string armedFile;
        bool off;

        public string PropertiesPath { get; }
        public Application App { get; private set; }

        /// <summary>Starts the app as a fresh launch; the properties file keeps Application.Properties
        /// between launches (a second Phone on the same file is the next launch).</summary>
        public Phone(string propertiesFile)
        {
            PropertiesPath = Path.GetFullPath(propertiesFile);
            lock (setup) HostPlatformServices.Install();
            ui = new UiThread("phone UI");
            ui.Unhandled += Crashed;
            HostPlatformServices.Ui = ui;
            HostPlatformServices.Report = t => Report(t);
            PropertiesFile.Path = PropertiesPath;
            StandIn.SecureStorageFile = PropertiesPath + ".keystore";
            dialogs = new HostDialogs(Report);
            UserDialogs.Instance = dialogs;
            CrossMedia.Current = new HostCamera(Report);
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (_, a) => dialogs.PageAlert(a));
            StandIn.Reported += OnStandIn;
            OnUi(() =>
            {
                APPSaisieFrais.App.CurrentLanguage = null; // a static field: a new process starts without it
                App = new APPSaisieFrais.App();
                App.SendStart();
                SyncPages();
            });
            Settle();
        }

        public IReadOnlyList<string> Reports { get { lock (log) return log.Select(l => l.text).ToList(); } }

        public Page VisiblePage => OnUi(() => Display.Visible(Display.Chain(App)));

        public T OnUi<T>(Func<T> f) => ui.Invoke(f);

        public void OnUi(Action a) => ui.Invoke(() => { a(); return 0; });

        void Report(string text) => Report(text, null);

        void Report(string text, Dialog dialog) { lock (log) log.Add((text, dialog)); }

        void OnStandIn(string text) => Report("phone: " + text);

        static string Describe(Exception e)
        {
            while (e is AggregateException { InnerExceptions.Count: 1 } || e is System.Reflection.TargetInvocationException) e = e.InnerException;
            return e.GetType().Name + ": " + e.Message;
        }

        /// <summary>What the platform does as pages come and go: renderers make them platform-enabled,
        /// and the page now on screen gets Appearing (the one that left, Disappearing).</summary>
        void SyncPages()
        {
            foreach (var p in Display.AllPages(App))
                if (!p.IsPlatformEnabled) p.IsPlatformEnabled = true;
            var chain = Display.Chain(App, true);
            if (chain.SequenceEqual(shownChain)) return;
            var old = shownChain;
            shownChain = chain;
            // Platform renderers send these as each page comes on screen; here they come only when
            // a Settle poll sees the shown chain change: pages that left get Disappearing in
            // reverse chain order, then new pages get Appearing in chain order, and an exception
            // in either is reported instead of closing the app.
            foreach (var p in Enumerable.Reverse(old)) if (!chain.Contains(p)) AppCode(p.SendDisappearing);
            foreach (var p in chain) if (!old.Contains(p)) AppCode(p.SendAppearing);
        }

        void Crashed(Exception e) => Report("APP EXCEPTION (a phone would close the app): " + Describe(e));

        void AppCode(Action a)
        {
            try { a(); }
            catch (Exception e) { Crashed(e); }
        }

        /// <summary>Waits until the UI queue is empty and no HTTP request is in flight nor the loading
        /// overlay up (or a dialog waits for the person), stable for 150 ms; at most 20 s.</summary>
        void Settle()
        {
            var total = Stopwatch.StartNew();
            var quiet = Stopwatch.StartNew();
            while (true)
            {
                OnUi(SyncPages);
                // A real phone never waits; here the UI queue must be empty, and a request in
                // flight or the loading overlay counts as busy only while no dialog waits, since
                // then only the person's answer can move on. Polls are 10 ms apart, so about 15
                // quiet polls in a row end the wait.
                bool busy = !ui.Idle || ((HttpWatch.InFlight > 0 || dialogs.Loading != null) && dialogs.Top == null);
                if (busy) quiet.Restart();
                if (quiet.ElapsedMilliseconds >= 150) break;
                // After 20 s the wait gives up with a report and the screen is returned anyway,
                // where a phone would simply go on.
                if (total.Elapsed > TimeSpan.FromSeconds(20)) { Report("still busy after 20 s (" + HttpWatch.InFlight + " HTTP request(s) in flight" + (dialogs.Loading != null ? ", loading overlay up" : "") + ")"); break; }
                Thread.Sleep(10);
            }
            if (armedFile != null && StandIn.NextPickedFile == null) { Report("file picker: picked " + armedFile); armedFile = null; }
        }

        /// <summary>Runs one command line; returns the screen after it settled (with what was
        /// reported since the last screen), or an "error: ..." line.</summary>
        public string Run(string command)
        {
            if (off) return "error: the phone is off";
            var (verb, rest) = Split(command ?? "");
            if (verb == "" || verb.StartsWith("#")) return "";
            try
            {
                string error;
                try { error = Execute(verb.ToLowerInvariant(), rest); }
                catch (Exception e) when (e is not TimeoutException) { error = null; Crashed(e); }
                if (verb.ToLowerInvariant() == "quit") return error ?? "the app is asleep; properties saved to " + PropertiesPath;
                if (error != null) return "error: " + error;
                Settle();
                return Screen();
            }
            catch (TimeoutException) { return "error: the UI thread has not answered for 60 s: the app hangs"; }
        }

        static readonly HashSet<string> Touches = new() { "type", "tap", "pick", "date", "time", "check", "row", "refresh", "swipe", "menu", "back" };

        string Execute(string verb, string rest)
        {
            var (name, arg) = Split(rest);
            arg = Unquote(arg);
            if (Touches.Contains(verb) && dialogs.Top != null) return "a dialog is waiting for an answer (ok" + (dialogs.Top.HasCancel ? "|cancel" : "") + "): the screen under it cannot be touched";
            if (Touches.Contains(verb) && dialogs.Loading != null) return "the loading overlay covers the screen (\"" + dialogs.Loading + "\"): nothing under it can be touched";
            switch (verb)
            {
                case "screen": return null;
                case "type": return OnUi(() => Type(name, arg));
                case "tap": return OnUi(() => Tap(Unquote(rest)));
                case "pick": return OnUi(() => Pick(name, arg));
                case "date":
                    if (!DateTime.TryParseExact(arg, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return "date wants yyyy-MM-dd";
                    return OnUi(() => Input<DatePicker>(name, "DatePicker", d => d.Date = date));
                case "time":
                    if (!TimeSpan.TryParseExact(arg, "hh\\:mm", CultureInfo.InvariantCulture, out var time)) return "time wants HH:mm";
                    return OnUi(() => Input<TimePicker>(name, "TimePicker", t => t.Time = time));
                case "check":
                    return OnUi(() => Input<CheckBox>(name, "CheckBox", c => c.IsChecked = !c.IsChecked));
                case "row": return OnUi(() => Row(rest));
                case "refresh": return OnUi(() => Refresh(rest));
                case "swipe": return OnUi(() => Swipe(rest));
                case "menu": return OnUi(Menu);
                case "back": return OnUi(Back);
                case "ok": return OnUi(() => dialogs.Answer(true));
                case "cancel": return OnUi(() => dialogs.Answer(false));
                case "photo":
                case "camera":
                    if (CrossMedia.Current is not FileCamera camera) return "the camera stand-in is not in place";
                    if (verb == "camera")
                    {
                        if (rest != "on" && rest != "off") return "camera on|off";
                        camera.IsCameraAvailable = rest == "on";
                        Report("camera: " + rest);
                        return null;
                    }
                    if (rest == "") return "photo PATH|none";
                    var photo = rest == "none" ? null : Path.GetFullPath(Unquote(rest));
                    if (photo != null && !File.Exists(photo)) return "no file " + photo;
                    camera.NextPhotoPath = photo;
                    Report(photo == null ? "camera: the next capture is cancelled" : "camera: the next photo is " + photo);
                    return null;
                case "file":
                    if (rest == "") return "file PATH|none";
                    var file = rest == "none" ? null : Path.GetFullPath(Unquote(rest));
                    if (file != null && !File.Exists(file)) return "no file " + file;
                    StandIn.NextPickedFile = armedFile = file;
                    Report(file == null ? "file picker: the next pick is cancelled" : "file picker: the next pick is " + file);
                    return null;
                case "quit": Dispose(); return null;
                default: return "unknown command '" + verb + "' (type tap pick date time check row refresh swipe menu back ok cancel photo camera file screen quit)";
            }
        }

        // ---- finding views on screen ----

        List<ShownView> Shown() => Display.Views(Display.Chain(App));

        /// <summary>
        /// A phone is touched at a position; here a view is found by name (exact, then ignoring
        /// case), then by each given text equal after trimming and ignoring case, then by each text
        /// containing r, and the first hit in screen order wins; for "save", a view named "Save"
        /// wins over a button whose text is "Save". The containing step is skipped when r is empty.
        /// </summary>
        static ShownView Find(IEnumerable<ShownView> views, string r, params Func<ShownView, string>[] texts)
        {
            var list = views.ToList();
            var hit = list.FirstOrDefault(v => v.Name == r) ?? list.FirstOrDefault(v => string.Equals(v.Name, r, StringComparison.OrdinalIgnoreCase));
            foreach (var text in texts)
                hit ??= list.FirstOrDefault(v => string.Equals(text(v)?.Trim(), r, StringComparison.OrdinalIgnoreCase));
            foreach (var text in texts)
                hit ??= list.FirstOrDefault(v => !string.IsNullOrEmpty(r) && (text(v)?.Contains(r, StringComparison.OrdinalIgnoreCase) ?? false));
            return hit;
        }

        string Input<T>(string name, string kind, Action<T> set) where T : View
        {
            var v = Find(Shown().Where(s => s.View is T), name);
            if (v == null) return $"no {kind} '{name}' on screen";
            if (!((T)v.View).IsEnabled) return $"{kind} '{name}' is disabled";
            set((T)v.View);
            return null;
        }

        string Type(string name, string text)
        {
            var v = Find(Shown().Where(s => s.View is InputView), name, s => (s.View as Entry)?.Placeholder ?? (s.View as Editor)?.Placeholder);
            if (v == null) return $"no Entry/Editor '{name}' on screen";
            var input = (InputView)v.View;
            if (!input.IsEnabled || input.IsReadOnly) return $"'{name}' does not take text (disabled or read-only)";
            // The whole text is set in one assignment, so TextChanged fires once, whereas a phone
            // keyboard changes the text key by key.
            input.Text = text;
            return null;
        }

        string Tap(string r)
        {
            var chain = Display.Chain(App);
            var views = Display.Views(chain);
            var tappable = views.Where(s => s.View is Button || (s.View is View v && Display.Tappable(v))).ToList();
            var bar = Display.Toolbar(chain);
            var rowButtons = views.Where(s => s.View is ListView)
                .SelectMany(s => Display.Rows((ListView)s.View).Select(row => row.cell).OfType<ViewCell>())
                .SelectMany(c => Descendants(c.View)).OfType<Button>().Select(b => new ShownView(b, b.StyleId)).ToList();
            var hit = Find(tappable.Where(s => s.Name != null), r) ?? Find(bar, r, s => ((ToolbarItem)s.View).Text)
                ?? Find(tappable, r, s => Display.Text(s.View)) ?? Find(rowButtons, r, s => ((Button)s.View).Text);
            switch (hit?.View)
            {
                case null: return $"nothing tappable named or showing '{r}' on screen";
                case ToolbarItem t:
                    if (!t.IsEnabled) return $"toolbar item [{t.Text}] is disabled";
                    ((IMenuItemController)t).Activate();
                    return null;
                case Button b:
                    // A phone ignores a tap on a disabled button; here nothing fires and an error
                    // is returned.
                    if (!b.IsEnabled) return $"button [{b.Text}] is disabled";
                    b.SendPressed(); b.SendReleased(); b.SendClicked();
                    return null;
                case View v:
                    if (!v.IsEnabled) return $"'{r}' is disabled";
                    foreach (var g in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(v);
                    return null;
                default: return $"'{r}' cannot be tapped";
            }
        }

        static IEnumerable<Element> Descendants(Element e) =>
            e == null ? Enumerable.Empty<Element>() : new[] { e }.Concat(e.LogicalChildren.SelectMany(Descendants));

        string Pick(string name, string item)
        {
            var v = Find(Shown().Where(s => s.View is Picker), name, s => ((Picker)s.View).Title);
            if (v == null) return $"no Picker '{name}' on screen";
            var picker = (Picker)v.View;
            if (!picker.IsEnabled) return $"Picker '{name}' is disabled";
            var items = picker.Items.ToList();
            int i = items.FindIndex(t => string.Equals(t, item, StringComparison.OrdinalIgnoreCase));
            if (i < 0) i = items.FindIndex(t => item != "" && (t?.Contains(item, StringComparison.OrdinalIgnoreCase) ?? false));
            if (i < 0) return $"Picker '{name}' has no item '{item}' (items: {string.Join(", ", items)})";
            // The selection is set directly, with no list dialog as a phone shows; the item is
            // matched exactly ignoring case, then by containment, and the first match in item
            // order is taken.
            picker.SelectedIndex = i;
            return null;
        }

        string Row(string rest)
        {
            var lists = Shown().Where(s => s.View is ListView).ToList();
            if (lists.Count == 0) return "no list on screen";
            var (first, more) = Split(rest);
            var named = more != "" ? Find(lists, first) : null;
            var which = Unquote(named != null ? more : rest);
            bool byIndex = int.TryParse(which, out var n);
            var candidates = named != null ? new List<ShownView> { named } : byIndex ? lists.Take(1).ToList() : lists;
            foreach (var sv in candidates)
            {
                var lv = (ListView)sv.View;
                var rows = Display.Rows(lv);
                int index = byIndex ? (n >= 0 && n < rows.Count ? n : -1)
                    : rows.FindIndex(r => Display.RowText(r.item, r.cell).Split(" | ").Any(p => string.Equals(p, which, StringComparison.OrdinalIgnoreCase)));
                if (index < 0 && !byIndex)
                    index = rows.FindIndex(r => Display.RowText(r.item, r.cell).Contains(which, StringComparison.OrdinalIgnoreCase));
                if (index < 0) continue;
                if (!lv.IsEnabled) return $"list {sv.Name} is disabled";
                lv.NotifyRowTapped(index, rows[index].cell);
                return null;
            }
            return $"no row '{which}' in {(named != null ? "list " + named.Name : byIndex ? "list " + lists[0].Name : "the lists on screen")}";
        }

        string Refresh(string name)
        {
            var lists = Shown().Where(s => s.View is ListView).ToList();
            var sv = name == "" ? lists.FirstOrDefault() : Find(lists, name);
            if (sv == null) return name == "" ? "no list on screen" : $"no list '{name}' on screen";
            var lv = (ListView)sv.View;
            if (!lv.IsPullToRefreshEnabled) return $"list {sv.Name} has pull-to-refresh off";
            lv.BeginRefresh();
            return null;
        }

        string Swipe(string where)
        {
            if (Display.Visible(Display.Chain(App)) is not CarouselPage carousel) return "the page on screen does not swipe (not a carousel)";
            var children = carousel.Children;
            int at = children.IndexOf(carousel.CurrentPage);
            int to = where switch { "left" => at + 1, "right" => at - 1, _ => int.TryParse(where, out var n) ? n - 1 : -2 };
            if (to == -2) return "swipe left|right|N (N from 1)";
            if (to < 0 || to >= children.Count) return $"no page there (page {at + 1} of {children.Count})";
            carousel.CurrentPage = children[to];
            return null;
        }

        string Menu()
        {
            if (App.MainPage is not FlyoutPage f) return "this app has no side menu";
            if (!f.IsGestureEnabled) return "the side menu is locked (IsGestureEnabled false): it does not open yet";
            if (!f.IsPresented) f.IsPresented = true;
            return null;
        }

        string Back()
        {
            var root = App.MainPage;
            if (root is FlyoutPage f && f.IsPresented && !f.ShouldShowSplitMode)
            {
                f.IsPresented = false; // the drawer closes first, as on a phone
                return null;
            }
            // A phone's back button closes the app when no page takes it (SendBackButtonPressed
            // false); here the app stays open and only a report is made.
            if (!root.SendBackButtonPressed()) Report("back: the app would close");
            return null;
        }

        // ---- the screen ----

        public string Screen() => OnUi(Render);

        string Render()
        {
            var sb = new StringBuilder();
            var chain = Display.Chain(App);
            if (chain.Count == 0) return "(no page)\n";
            var visible = Display.Visible(chain);
            var leaf = chain[^1];
            var title = string.IsNullOrEmpty(leaf.Title) ? visible.Title : leaf.Title;
            sb.Append("== ").Append(visible.GetType().Name).Append(string.IsNullOrEmpty(title) ? "" : " \"" + title + "\"");
            if (visible != leaf && visible is IPageContainer<Page> pc)
            {
                var kids = visible.LogicalChildren.OfType<Page>().ToList();
                sb.Append($" page {kids.IndexOf(pc.CurrentPage) + 1}/{kids.Count}");
            }
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            if (nav != null && nav.Navigation.NavigationStack.Count > 1)
                sb.Append($" [stack {nav.Navigation.NavigationStack.Count}{(NavigationPage.GetHasBackButton(nav.CurrentPage) ? ", back arrow" : "")}]");
            sb.AppendLine();
            if (App.MainPage is FlyoutPage f)
                sb.AppendLine($"menu: {(f.IsPresented ? "open" : "closed")}, gestures {(f.IsGestureEnabled ? "on" : "off")}");
            var bar = Display.Toolbar(chain);
            if (bar.Count > 0)
                sb.AppendLine("toolbar: " + string.Join(" ", bar.Select(t => ((ToolbarItem)t.View) is var i
                    ? $"{(t.Name == null ? "" : t.Name + ":")}[{i.Text}{(i.IsEnabled ? "" : " (disabled)")}]{(i.Order == ToolbarItemOrder.Secondary ? "(more)" : "")}" : "")));
            foreach (var sv in Display.Views(chain))
            {
                if (sv.View is ListView) { Display.WriteList(sb, sv); continue; }
                var line = Display.Describe(sv);
                if (line != null) sb.AppendLine(line);
            }
            if (dialogs.Loading != null) sb.AppendLine("loading: " + dialogs.Loading);
            var top = dialogs.Top;
            if (top != null) sb.AppendLine($"DIALOG {top}  (waiting: {(top.HasCancel ? "ok|cancel" : "ok")})");
            lock (log)
            {
                foreach (var (text, dialog) in log.Skip(printed))
                    if (dialog == null || dialog != top) sb.AppendLine("* " + text);
                printed = log.Count;
            }
            return sb.ToString();
        }

        // ---- command-line words ----

        static (string first, string rest) Split(string s)
        {
            s = s.Trim();
            if (s.StartsWith("\""))
            {
                int end = s.IndexOf('"', 1);
                if (end > 0) return (s[1..end], s[(end + 1)..].Trim());
            }
            int sp = s.IndexOf(' ');
            return sp < 0 ? (s, "") : (s[..sp], s[(sp + 1)..].Trim());
        }

        static string Unquote(string s) => s.Length >= 2 && s[0] == '"' && s[^1] == '"' ? s[1..^1] : s;

        /// <summary>The app goes to sleep, its properties are saved, the UI thread stops.</summary>
        public void Dispose()
        {
            if (off) return;
            off = true;
            try
            {
                OnUi(() =>
                {
                    App?.SendSleep();
                    if (App != null) PropertiesFile.Write(PropertiesPath, App.Properties);
                });
            }
            catch (Exception e) { Report("while going to sleep: " + Describe(e)); }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            StandIn.Reported -= OnStandIn;
            ui.Dispose();
        }
    }

    /// <summary>The camera stand-in, telling the person when the app opens the camera.</summary>
    sealed class HostCamera : FileCamera, IMedia
    {
        readonly Action<string> report;
        public HostCamera(Action<string> report) => this.report = report;

        System.Threading.Tasks.Task<MediaFile> IMedia.TakePhotoAsync(StoreCameraMediaOptions options)
        {
            report(NextPhotoPath == null ? "camera: opened; no photo named (photo PATH), so the person cancels" : "camera: photo taken from " + NextPhotoPath);
            return TakePhotoAsync(options);
        }
    }
}
