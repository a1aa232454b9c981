// The host's text screen and typed touch: prints the page or popup on top, one line per element
// (x:Name, kind, text), and finds an element by its name or text for a typed command.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace QuabeDex.Host
{
    public class Screen
    {
        readonly List<(Element element, string name, int depth)> _seen = new List<(Element, string, int)>();

        /// <summary>The page that is showing: the top popup, else the current page of the navigation and tab pages.</summary>
        public static Page Top(Page root, IReadOnlyList<Page> popups)
        {
            if (popups != null && popups.Count > 0) return popups[popups.Count - 1];
            var page = root;
            while (true)
            {
                if (page is NavigationPage nav && nav.Navigation.ModalStack.Count > 0) page = nav.Navigation.ModalStack.Last();
                else if (page is NavigationPage n && n.CurrentPage != null) page = n.CurrentPage;
                else if (page is MultiPage<Page> multi && multi.CurrentPage != null) page = multi.CurrentPage;
                else if (page is MasterDetailPage md && md.Detail != null) page = md.IsPresented ? md.Master : md.Detail;
                else return page;
            }
        }

        public string Render(Page page, Page root)
        {
            _seen.Clear();
            var lines = new List<string>();
            if (root is NavigationPage nav)
                lines.Add("== " + string.Join(" > ", nav.Navigation.NavigationStack.Select(Title)));
            var tabs = FindTabs(page, root);
            if (tabs != null)
                lines.Add("tabs: " + string.Join(" | ", tabs.Children.Select((c, i) => (c == tabs.CurrentPage ? "*" : "") + i + ":" + Title(c) + Badge(c))));
            lines.Add("[" + page.GetType().Name + "] " + page.Title);
            Walk(page, 1, lines, new Dictionary<object, string>());
            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>One view's lines as the screen prints them, named as on the page it stands on.</summary>
        public string Render(View view)
        {
            var outer = new List<Element>();
            for (var e = view.Parent; e != null; e = e.Parent) outer.Insert(0, e);
            var lines = new List<string>();
            Walk(view, 0, lines, outer.Aggregate(new Dictionary<object, string>(), (names, e) => Names(e, names)));
            return string.Join(Environment.NewLine, lines);
        }

        static TabbedPage FindTabs(Page page, Page root)
        {
            for (Element e = page; e != null; e = e.Parent) if (e is TabbedPage t) return t;
            return null;
        }

        /// <summary>The badge a tab shows, such as an unread count.</summary>
        static string Badge(Page p) => p.GetValue(Plugin.Badge.Abstractions.TabBadge.BadgeTextProperty) is string badge && badge != "" ? " (" + badge + ")" : "";

        static string Title(Page p) => string.IsNullOrEmpty(p.Title) ? p.GetType().Name : p.Title;

        void Walk(Element element, int depth, List<string> lines, Dictionary<object, string> names)
        {
            names = Names(element, names);
            if (element is VisualElement ve && !ve.IsVisible) return;
            foreach (var child in Children(element))
            {
                names.TryGetValue(child, out var name);
                var text = Text(child);
                if (name != null || text != null || child is Button || child is InputView || child is ListView || child is ItemsView || child is ToolbarItem)
                {
                    _seen.Add((child, name, depth));
                    lines.Add(new string(' ', depth * 2) + (name != null ? name + " " : "") + child.GetType().Name + (text != null ? ": " + text.Replace("\n", " / ") : "") + (child is VisualElement cv && !cv.IsVisible ? " (hidden)" : ""));
                }
                foreach (var span in (child as Label)?.FormattedText?.Spans.Where(names.ContainsKey) ?? Enumerable.Empty<Span>())
                {
                    _seen.Add((span, names[span], depth + 1));
                    lines.Add(new string(' ', depth * 2 + 2) + names[span] + " Span: " + span.Text);
                }
                Walk(child, depth + 1, lines, names);
            }
        }

        /// <summary>x:Name entries of the element's own name scope, added to those of its parents.</summary>
        static Dictionary<object, string> Names(Element element, Dictionary<object, string> outer)
        {
            if (!(NameScope.GetNameScope(element) is NameScope scope)) return outer;
            var field = typeof(NameScope).GetField("_names", BindingFlags.NonPublic | BindingFlags.Instance);
            if (!(field?.GetValue(scope) is IDictionary dict)) return outer;
            var names = new Dictionary<object, string>(outer);
            foreach (DictionaryEntry entry in dict) if (entry.Value != null) names[entry.Value] = (string)entry.Key;
            return names;
        }

        /// <summary>Children as the phone would show them; list rows are made from their templates.</summary>
        static IEnumerable<Element> Children(Element element)
        {
            if (element is Page page)
                foreach (var item in page.ToolbarItems) yield return item;
            if (element is ListView list)
            {
                if (((IListViewController)list).HeaderElement is Element header) yield return header;
                var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < templated.Count; i++)
                    yield return templated[i];
                if (list.FooterElement != null) yield return list.FooterElement;
                yield break;
            }
            if (element is ItemsView items && !(element is CarouselView))
            {
                foreach (var view in Rows(items)) yield return view;
                yield break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
                yield return child;
        }

        static readonly Dictionary<object, View> RowCache = new Dictionary<object, View>();

        static IEnumerable<View> Rows(ItemsView items)
        {
            // A CollectionView on a device makes row views only for the items scrolled into view
            // and reuses them. Here every item in ItemsSource gets its own view from the template,
            // and RowCache keeps that view for the rest of the run, keyed by the item.
            if (items.ItemsSource == null || items.ItemTemplate == null) yield break;
            foreach (var item in items.ItemsSource)
            {
                if (!RowCache.TryGetValue(item, out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    var content = template.CreateContent();
                    view = content is ViewCell cell ? cell.View : (View)content;
                    view.BindingContext = item;
                    view.Parent = items;
                    RowCache[item] = view;
                }
                yield return view;
            }
        }

        static string Text(Element e)
        {
            switch (e)
            {
                case Label l: return l.FormattedText?.ToString() ?? l.Text;
                case Button b: return b.Text + (b.IsEnabled ? "" : " (disabled)");
                case Entry en: return $"[{en.Text}] ({en.Placeholder})" + Error(en);
                case Editor ed: return $"[{ed.Text}] ({ed.Placeholder})" + Error(ed);
                case Picker p: return $"<{(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : p.Title)}> of {p.Items.Count}";
                case DatePicker d: return d.Date.ToString("yyyy-MM-dd");
                case Xamarin.Forms.GoogleMaps.Map m: return string.Join(" | ", m.Pins.Select(x => (x == m.SelectedPin ? "*" : "") + x.Label));
                case Switch s: return s.IsToggled ? "on" : "off";
                case CheckBox c: return c.IsChecked ? "[x]" : "[ ]";
                case Plugin.InputKit.Shared.Controls.CheckBox ic: return (ic.IsChecked ? "[x]" : "[ ]") + (ic.Text != null ? " " + ic.Text : "");
                case Plugin.InputKit.Shared.Controls.RadioButton r: return (r.IsChecked ? "(x) " : "( ) ") + r.Text;
                case ToolbarItem t: return t.Text;
                case TextCell tc: return tc.Text + (tc.Detail != null ? " / " + tc.Detail : "");
                case ActivityIndicator a: return a.IsRunning ? "(busy)" : null;
                case WebView w: return w.Source is UrlWebViewSource url ? "<" + url.Url + ">" : w.Source is HtmlWebViewSource html ? PageText(html.Html) : null;
                default:
                    switch (e.GetType().GetProperty("Source")?.GetValue(e))
                    {
                        case UriImageSource uri: return "<" + uri.Uri + ">";
                        case FileImageSource file: return "<" + file.File + ">";
                        default: return null;
                    }
            }
        }

        /// <summary>The message an input shows under itself while it holds a wrong value.</summary>
        static string Error(Element e) =>
            e.GetType().GetProperty("IsErrorMessageShown")?.GetValue(e) is true ? " ! " + e.GetType().GetProperty("ErrorMessage")?.GetValue(e) : "";

        /// <summary>A web page's text as the reader sees it: no head, style or script, no tags.</summary>
        static string PageText(string html) => System.Net.WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(Regex.Replace(html ?? "",
            "<(head|style|script)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]+>", " "), "\\s+", " ").Trim());

        /// <summary>The n-th element on the last screen printed whose x:Name or text (else, unnamed, its kind) is <paramref name="key"/>.</summary>
        public Element Find(string key, int n = 0)
        {
            var byName = _seen.Where(x => x.name == key).Select(x => x.element).ToList();
            if (byName.Count == 0)
                byName = _seen.Where(x => string.Equals(Text(x.element)?.Trim(), key, StringComparison.OrdinalIgnoreCase)).Select(x => x.element).ToList();
            if (byName.Count == 0)
                byName = _seen.Where(x => x.name == null && x.element.GetType().Name == key).Select(x => x.element).ToList();
            byName = byName.OrderBy(x => x is VisualElement v && !v.IsVisible).ToList();
            return n < byName.Count ? byName[n] : null;
        }

        /// <summary>Touches an element as a finger would: buttons click, tappable views tap, switches toggle.</summary>
        public static bool Tap(Element e)
        {
            switch (e)
            {
                case Button b: ((IButtonController)b).SendClicked(); return true;
                case ImageButton ib: ((IButtonController)ib).SendClicked(); return true;
                case ToolbarItem t: ((IMenuItemController)t).Activate(); return true;
                case Switch s: s.IsToggled = !s.IsToggled; return true;
                case CheckBox c: c.IsChecked = !c.IsChecked; return true;
                case Span span when span.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault()?.Command is System.Windows.Input.ICommand command:
                    command.Execute(null); return true;
            }
            for (var el = e; el != null; el = el.Parent)
            {
                if (el is View v && v.IsEnabled)
                {
                    var tap = v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
                    if (tap != null) { tap.SendTapped(v); return true; }
                    if (v is Label label && label.FormattedText?.Spans.SelectMany(x => x.GestureRecognizers).OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer spanTap) { spanTap.SendTapped(label); return true; }
                }
                if (el is Cell cell && cell.Parent is ListView list)
                {
                    var index = ((ITemplatedItemsView<Cell>)list).TemplatedItems.IndexOf(cell);
                    ((IListViewController)list).NotifyRowTapped(index, cell);
                    return true;
                }
                if (el.Parent is ItemsView items && el is View r && items is SelectableItemsView sel)
                {
                    sel.SelectedItem = r.BindingContext;
                    return true;
                }
            }
            return false;
        }
    }
}
