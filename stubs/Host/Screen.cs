// Stand-in for the phone's screen (the platform renderers): which page is visible, and its views
// written out as text lines, each with the x:Name (or field name) the person can refer to it by.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using Xamarin.Forms;

namespace SaisieFrais.Host
{
    /// <summary>One view on screen, with the name it is known by (null when it has none).</summary>
    public sealed record ShownView(Element View, string Name);

    static class Display
    {
        public const int MaxRows = 30;

        /// <summary>Pages from the root to the one on screen: MainPage, then
        /// Flyout (menu open) or Detail, NavigationPage.CurrentPage, a carousel's current child. For the
        /// pages' lifecycle the open menu is a drawer over the Detail, which stays shown.</summary>
        public static List<Page> Chain(Application app, bool lifecycle = false)
        {
            var chain = new List<Page>();
            Page p = app?.MainPage;
            while (p != null && !chain.Contains(p))
            {
                chain.Add(p);
                p = p switch
                {
                    FlyoutPage f => f.IsPresented && !lifecycle ? f.Flyout : f.Detail,
                    IPageContainer<Page> c => c.CurrentPage,
                    _ => null,
                };
            }
            return chain;
        }

        /// <summary>The visible page: a carousel counts itself, else the leaf.</summary>
        public static Page Visible(List<Page> chain) =>
            chain.FirstOrDefault(p => p is CarouselPage) ?? chain.LastOrDefault();

        public static IEnumerable<Page> AllPages(Application app)
        {
            var stack = new Stack<Page>();
            if (app?.MainPage == null) yield break;
            stack.Push(app.MainPage);
            var seen = new HashSet<Page>();
            while (stack.Count > 0)
            {
                var p = stack.Pop();
                if (p == null || !seen.Add(p)) continue;
                yield return p;
                if (p is FlyoutPage f) { stack.Push(f.Flyout); stack.Push(f.Detail); }
                foreach (var c in p.LogicalChildren.OfType<Page>()) stack.Push(c);
            }
        }

        /// <summary>Views shown by the leaf page of the chain, in screen order (hidden ones left out).</summary>
        public static List<ShownView> Views(List<Page> chain)
        {
            var names = Names(chain);
            var result = new List<ShownView>();
            int lists = 0;
            void Walk(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                names.TryGetValue(e, out var name);
                if (name == null && !string.IsNullOrEmpty(e.StyleId) && e.StyleId != e.GetType().Name) name = e.StyleId;
                if (e is ListView && name == null) name = "#" + (lists + 1);
                if (e is ListView) lists++;
                if (e is Page || e is Layout)
                {
                    if (e is View lv && Tappable(lv)) result.Add(new ShownView(e, name));
                    IEnumerable<Element> children = e.LogicalChildren;
                    if (e is Grid) children = children.OrderBy(c => Grid.GetRow(c)).ThenBy(c => Grid.GetColumn(c)).ToList();
                    foreach (var c in children.ToList()) Walk(c);
                }
                else if (e is View) result.Add(new ShownView(e, name));
            }
            if (chain.Count > 0) Walk(chain[^1]);
            return result;
        }

        /// <summary>Toolbar items the navigation bar shows for this chain (enabled or not).</summary>
        public static List<ShownView> Toolbar(List<Page> chain)
        {
            var names = Names(chain);
            return chain.SelectMany(p => p.ToolbarItems).Where(t => !string.IsNullOrEmpty(t.Text))
                .Select(t => new ShownView(t, names.TryGetValue(t, out var n) ? n : null)).ToList();
        }

        /// <summary>x:Name fields (and other named fields) of the pages on screen.</summary>
        static Dictionary<Element, string> Names(List<Page> chain)
        {
            var names = new Dictionary<Element, string>();
            foreach (var page in chain)
                for (var t = page.GetType(); t != null && t.Assembly != typeof(Page).Assembly; t = t.BaseType)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (!f.Name.Contains('<') && f.GetValue(page) is Element e && !(e is Page) && !names.ContainsKey(e))
                            names[e] = f.Name;
            return names;
        }

        public static bool Tappable(View v) => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        static string One(string s) => s == null ? "" : s.Replace("\r", "").Replace("\n", " / ");

        public static string Text(Element e) => e switch
        {
            Label l => One(l.Text),
            Button b => One(b.Text),
            Entry en => en.Text,
            Editor ed => ed.Text,
            _ => null,
        };

        static string Source(ImageSource s) => s switch
        {
            null => "no source",
            FileImageSource f => "source file " + f.File,
            StreamImageSource => "source stream",
            _ => "source " + s.GetType().Name,
        };

        /// <summary>One line for a view; null when it shows nothing worth a line.</summary>
        public static string Describe(ShownView sv)
        {
            var e = sv.View;
            string n = sv.Name == null ? "" : " " + sv.Name;
            string off = e is VisualElement ve && !ve.IsEnabled ? " (disabled)" : "";
            string tap = e is View v && Tappable(v) ? " (tappable)" : "";
            string Quote(string t) => "\"" + One(t) + "\"";
            switch (e)
            {
                case Label l:
                    var text = Text(l);
                    return string.IsNullOrEmpty(text) && sv.Name == null && tap == "" ? null : $"Label{n}: {text}{tap}";
                case Entry en:
                    return $"{(en.GetType() == typeof(Entry) ? "Entry" : "Entry(" + en.GetType().Name + ")")}{n}: " +
                        (en.IsPassword && !string.IsNullOrEmpty(en.Text) ? Quote(new string('•', en.Text.Length)) : Quote(en.Text)) +
                        (string.IsNullOrEmpty(en.Placeholder) ? "" : $" (placeholder {en.Placeholder})") + (en.IsPassword ? " (password)" : "") + off;
                case Editor ed:
                    return $"Editor{n}: {Quote(ed.Text)}" + (string.IsNullOrEmpty(ed.Placeholder) ? "" : $" (placeholder {ed.Placeholder})") + off;
                case Button b:
                    return $"Button{n}: [{One(b.Text)}]{off}";
                case Picker p:
                    var items = p.Items.ToList();
                    var sel = p.SelectedIndex >= 0 && p.SelectedIndex < items.Count ? items[p.SelectedIndex] : "(none" + (string.IsNullOrEmpty(p.Title) ? ")" : ": " + p.Title + ")");
                    return $"Picker{n}: {sel} (of {(items.Count == 0 ? "no items" : string.Join(", ", items))}){off}";
                // The date is always written as yyyy-MM-dd, and the time below it as
                // hours:minutes, whatever the picker's Format property is; on a device, Format
                // sets how the value is displayed.
                case DatePicker d:
                    return $"DatePicker{n}: {d.Date:yyyy-MM-dd}{off}";
                case TimePicker t:
                    return $"TimePicker{n}: {t.Time:hh\\:mm}{off}";
                case CheckBox c:
                    return $"CheckBox{n}: [{(c.IsChecked ? "x" : " ")}]{off}";
                case Image i:
                    return $"Image{n}: ({Source(i.Source)}){tap}";
                // A BoxView gives no line here, though on a device it draws a coloured rectangle.
                case BoxView:
                    return null;
                case ListView:
                    return null; // written by Rows
                // Any other view, such as a Switch or a Slider, gives only its type, name and tap
                // mark, so the value or state a device would draw is not written.
                default:
                    return $"{e.GetType().Name}{n}{tap}";
            }
        }

        /// <summary>The ListView's rows, through its own cells (its ItemTemplate).</summary>
        public static List<(object item, Cell cell)> Rows(ListView lv)
        {
            var items = lv.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
            var rows = new List<(object, Cell)>();
            for (int i = 0; i < items.Count; i++)
            {
                Cell cell = null;
                try { cell = lv.TemplatedItems[i]; } catch (Exception) { }
                rows.Add((items[i], cell));
            }
            return rows;
        }

        public static string RowText(object item, Cell cell)
        {
            switch (cell)
            {
                case TextCell t: return string.Join(" | ", new[] { t.Text, t.Detail }.Where(s => !string.IsNullOrEmpty(s)));
                case ViewCell v when v.View != null:
                    var parts = new List<string>();
                    void Walk(Element e)
                    {
                        if (e is VisualElement ve && !ve.IsVisible) return;
                        switch (e)
                        {
                            case Button b: parts.Add("[" + One(b.Text) + "]"); break;
                            case Label or Entry or Editor: var s = Text(e); if (!string.IsNullOrEmpty(s)) parts.Add(One(s)); break;
                            case Image i when i.Source != null: parts.Add("(image)"); break;
                            // For any other kind of view, such as a Switch, only its logical
                            // children are walked, so the view's own state, which a device draws,
                            // is left out of the row.
                            default: foreach (var c in e.LogicalChildren) Walk(c); break;
                        }
                    }
                    Walk(v.View);
                    return string.Join(" | ", parts);
                default: return One(item?.ToString());
            }
        }

        public static void WriteList(StringBuilder sb, ShownView sv)
        {
            var lv = (ListView)sv.View;
            var rows = Rows(lv);
            sb.Append($"ListView {sv.Name}: {rows.Count} row{(rows.Count == 1 ? "" : "s")}");
            if (lv.IsRefreshing) sb.Append(" (refreshing)");
            sb.AppendLine();
            // Only the first MaxRows rows are written, then a count of the rest, whereas a
            // device's ListView lets every row be scrolled into view.
            for (int i = 0; i < rows.Count && i < MaxRows; i++)
                sb.AppendLine($"  {(lv.SelectedItem != null && Equals(lv.SelectedItem, rows[i].item) ? ">" : " ")}[{i}] {RowText(rows[i].item, rows[i].cell)}");
            if (rows.Count > MaxRows) sb.AppendLine($"   ... {rows.Count - MaxRows} more rows");
        }
    }
}
