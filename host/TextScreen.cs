using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace TalvoTia.Host
{
    /// <summary>
    /// One line of the screen: what it shows, the view it comes from and what tapping it does.
    /// </summary>
    public class ScreenLine
    {
        public string Text { get; set; }

        /// <summary>
        /// The text that commands match: a button's title, an entry's placeholder.
        /// </summary>
        public string Name { get; set; }

        public Element Element { get; set; }

        /// <summary>
        /// The row that the view sits in; looking for what handles a tap stops there.
        /// </summary>
        public Element Row { get; set; }

        /// <summary>
        /// A row's, a tab's or a link's own tap, used when no view on the way handles it.
        /// </summary>
        public Action Tap { get; set; }

        public List<ScreenLine> Inner { get; set; }
    }

    /// <summary>
    /// The renderer's stand-in: writes what is visible as lines of text, in tree order, and does
    /// what a finger would on them. Lists show a window of rows that scrolling widens; a web view
    /// is a small browser that loads its address over HTTP.
    /// </summary>
    public class TextScreen
    {
        const int RowsPerScroll = 10;

        readonly ConditionalWeakTable<Element, Dictionary<object, View>> realized = new ConditionalWeakTable<Element, Dictionary<object, View>>();
        readonly ConditionalWeakTable<Element, ListWindow> windows = new ConditionalWeakTable<Element, ListWindow>();
        readonly ConditionalWeakTable<WebView, Browser> browsers = new ConditionalWeakTable<WebView, Browser>();
        readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
        readonly Action<string> print;
        List<Action> afterRender = new List<Action>();
        List<Element> visited = new List<Element>();

        public TextScreen(Action<string> print) => this.print = print;

        public List<ScreenLine> Lines { get; private set; } = new List<ScreenLine>();

        public string Text => string.Join("\n", Lines.Select(l => l.Text));

        /// <summary>
        /// Whether the last reading found views new to the screen, which then need a layout.
        /// </summary>
        public bool Appeared { get; private set; }

        /// <summary>
        /// Set by the host: the router's pop of the top modal, for a back that nothing on screen
        /// handles.
        /// </summary>
        public Func<Task<bool>> PopModal { get; set; }

        /// <summary>
        /// The page on top: the last modal page, else the application's main page.
        /// </summary>
        public static Page TopPage()
        {
            var main = Application.Current?.MainPage;
            return main?.Navigation.ModalStack.LastOrDefault() ?? main;
        }

        public void Render()
        {
            var lines = new List<ScreenLine>();
            afterRender = new List<Action>();
            visited = new List<Element>();
            Appeared = false;
            var page = TopPage();
            if (page != null) Walk(page, lines, null);
            Lines = lines;
            // Rows appearing and pages loading run once the screen is read, as a phone's list
            // and browser would after drawing.
            foreach (var action in afterRender) action();
        }

        void Walk(Element element, List<ScreenLine> lines, Element row)
        {
            if (element == null || element is VisualElement visual && (!visual.IsVisible || visual.Opacity <= 0))
            {
                Renderers(element as VisualElement);
                return;
            }
            visited.Add(element);
            // A view on screen has its renderer: Forms measures and lays out only such views.
            if (element is VisualElement shown && !shown.IsPlatformEnabled)
            {
                shown.IsPlatformEnabled = true;
                Appeared = true;
            }
            void Add(string text, string name = null, Action tap = null)
            {
                if (!string.IsNullOrWhiteSpace(text)) lines.Add(new ScreenLine { Text = text.Trim(), Name = (name ?? text).Trim(), Element = element, Row = row, Tap = tap });
            }
            switch (element)
            {
                case NavigationPage navigation:
                    Walk(navigation.CurrentPage, lines, row);
                    return;
                case TabbedPage tabs:
                    foreach (var tab in tabs.Children.ToList()) Add((tab == tabs.CurrentPage ? "tab* " : "tab ") + tab.Title, tab.Title, () => tabs.CurrentPage = tab);
                    Walk(tabs.CurrentPage, lines, row);
                    return;
                case FlyoutPage flyout:
                    if (flyout.IsPresented) Walk(flyout.Flyout, lines, row);
                    Walk(flyout.Detail, lines, row);
                    return;
                case Page page:
                    // A page without a title is named by its class, so that the reader knows which is up.
                    Add("# " + (string.IsNullOrEmpty(page.Title) ? "(" + page.GetType().Name + ")" : page.Title), page.Title ?? "");
                    break;
                case Label label when label.TextType == TextType.Html:
                    // As the phone draws it: the text without its tags, and a touch on a link opens it.
                    Add(HtmlText(label.Text));
                    foreach (var (text, href) in Browser.LinksIn(label.Text ?? ""))
                    {
                        lines.Add(new ScreenLine { Text = "-> " + text, Name = text, Element = label, Row = label, Tap = () => Open(href) });
                    }
                    return;
                case Label label:
                    Add(label.Text ?? label.FormattedText?.ToString());
                    return;
                case Button button:
                    Add("[" + button.Text + "]" + (button.IsEnabled ? "" : " (disabled)"), button.Text);
                    return;
                case ActivityIndicator spinner:
                    Add(spinner.IsRunning ? "(loading)" : null);
                    return;
                case Switch toggle:
                    Add(toggle.IsToggled ? "(on)" : "(off)");
                    return;
                case Xamarin.Forms.GoogleMaps.Map map:
                    foreach (var pin in map.Pins.Where(p => p.IsVisible).ToList())
                    {
                        lines.Add(new ScreenLine { Text = (pin == map.SelectedPin ? "(pin*) " : "(pin) ") + pin.Label, Name = pin.Label, Element = map, Row = map, Tap = () => map.SendPinClicked(pin) });
                    }
                    return;
                case WebView web:
                    Browse(web, lines, row);
                    return;
                case ListView list:
                    Walk(list.Header as View, lines, row);
                    ListRows(list, lines);
                    Walk(list.Footer as View, lines, row);
                    return;
            }
            var children = ((IElementController)element).LogicalChildren.ToList();
            // Items that no view shows yet are the platform's to show, each from the template.
            if (children.Count == 0 && !(element is Layout) && Get(element, "ItemsSource") is IEnumerable items && Get(element, "ItemTemplate") is DataTemplate template)
            {
                TemplatedRows(element, items, template, lines);
                return;
            }
            var before = lines.Count;
            // A control's own text, placeholder or title shows when no view inside it shows it.
            if (!(element is Page) && children.Count == 0)
            {
                var placeholder = Get(element, "Placeholder") as string;
                var text = Get(element, "Text") as string;
                if (placeholder != null) Add("{" + placeholder + ": " + (IsPassword(element) ? new string('*', text?.Length ?? 0) : text) + "}", placeholder);
                else Add(text);
                Add(Get(element, "Title") is string title && title.Length > 0 ? "## " + title : null, Get(element, "Title") as string);
            }
            foreach (var child in children) Walk(child, lines, row);
            // A control that takes a tap and shows nothing but an image is named by the image's file.
            if (lines.Count == before && Tappable(element) && ImageName(element) is string image)
            {
                Add("[" + image + "]" + ((element as VisualElement)?.IsEnabled == false ? " (disabled)" : ""), image);
            }
        }

        static bool Tappable(Element element) => element is ImageButton || (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().Any() == true
            || Get(element, "TappedCommand") is ICommand || Get(element, "Command") is ICommand;

        /// <summary>
        /// The file name, without folder and extension, of the first visible image in a view.
        /// </summary>
        static string ImageName(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible) return null;
            var source = Get(element, "Source") as ImageSource;
            var file = (source as FileImageSource)?.File ?? (source as UriImageSource)?.Uri?.AbsolutePath;
            if (file != null) return System.IO.Path.GetFileNameWithoutExtension(file);
            return ((IElementController)element).LogicalChildren.Select(ImageName).FirstOrDefault(name => name != null);
        }

        /// <summary>
        /// A transparent view is not read, but the phone gives it its renderer all the same: a
        /// layout holds its children back while a view in it has none.
        /// </summary>
        static void Renderers(VisualElement view)
        {
            if (view == null || !view.IsVisible) return;
            view.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)view).LogicalChildren) Renderers(child as VisualElement);
        }

        /// <summary>
        /// Lays out, top down, each layout on screen that holds a view not laid out yet, as the
        /// platform does before it draws, rather than waiting for Forms' pass on the main loop.
        /// True when a view got its place.
        /// </summary>
        public bool LayOut()
        {
            var placed = false;
            foreach (var layout in visited.OfType<Layout>())
            {
                var waiting = ((IElementController)layout).LogicalChildren.OfType<View>().Where(v => v.IsVisible && v.Width < 0).ToList();
                if (waiting.Count == 0 || layout.Width <= 0 || layout.Height <= 0) continue;
                layout.ForceLayout();
                placed |= waiting.Any(v => v.Width >= 0);
            }
            return placed;
        }

        /// <summary>
        /// The text of simple HTML as a label shows it: tags dropped, line breaks kept.
        /// </summary>
        static string HtmlText(string html) => WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html ?? "", @"<br\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));

        /// <summary>
        /// What the phone does with an address it is handed: a web address opens in the browser.
        /// </summary>
        static void Open(string address)
        {
            if (address.StartsWith("http://") || address.StartsWith("https://")) Xamarin.Essentials.Browser.OpenAsync(address);
            else Xamarin.Essentials.Launcher.OpenAsync(new Uri(address));
        }

        static bool IsPassword(Element element) => Get(element, "IsPassword") is bool password && password;

        static readonly Dictionary<(Type, string), PropertyInfo> properties = new Dictionary<(Type, string), PropertyInfo>();

        static object Get(object target, string property)
        {
            var key = (target.GetType(), property);
            if (!properties.TryGetValue(key, out var info))
            {
                properties[key] = info = key.Item1.GetProperties().FirstOrDefault(p => p.Name == property && p.GetIndexParameters().Length == 0);
            }
            return info?.GetValue(target);
        }

        ListWindow WindowOf(Element list) => windows.GetValue(list, _ => new ListWindow());

        /// <summary>
        /// Lays a row out under the one before, as the platform's list does, so that the app
        /// can read its bounds.
        /// </summary>
        static void Place(Element list, View view, ListWindow window)
        {
            var width = (list as VisualElement)?.Width ?? 0;
            if (view == null || width <= 0) return;
            var height = list is ListView fixedRows && !fixedRows.HasUnevenRows && fixedRows.RowHeight > 0 ? fixedRows.RowHeight
                : view.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request.Height;
            window.Tops.Add(window.Bottom);
            view.Layout(new Rectangle(0, window.Bottom, width, height));
            window.Bottom += height;
        }

        void Row(List<ScreenLine> lines, Element view, Element row, Action tap)
        {
            var inner = new List<ScreenLine>();
            if (row is TextCell textCell)
            {
                foreach (var text in new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t))) inner.Add(new ScreenLine { Text = text, Name = text, Element = row, Row = row });
            }
            else Walk(view, inner, row);
            if (inner.Count == 0) return;
            lines.Add(new ScreenLine { Text = "- " + string.Join(" | ", inner.Select(l => l.Text)), Name = string.Join(" ", inner.Select(l => l.Name)), Element = row, Row = row, Tap = tap, Inner = inner });
        }

        void ListRows(ListView list, List<ScreenLine> lines)
        {
            var window = WindowOf(list);
            window.Start();
            var shown = 0;
            var total = 0;
            void Cell(Cell cell, int group, int index)
            {
                total++;
                if (shown >= window.Rows) return;
                shown++;
                var view = (cell as ViewCell)?.View;
                Place(list, view, window);
                if (index < 0)
                {
                    var header = new List<ScreenLine>();
                    if (cell is TextCell text) header.Add(new ScreenLine { Text = text.Text });
                    else Walk(view, header, cell);
                    if (header.Count > 0) lines.Add(new ScreenLine { Text = "== " + string.Join(" | ", header.Select(l => l.Text)), Name = string.Join(" ", header.Select(l => l.Text)), Element = cell, Row = cell });
                    return;
                }
                Row(lines, view, cell, () =>
                {
                    if (group < 0) list.NotifyRowTapped(index, cell);
                    else list.NotifyRowTapped(group, index, cell);
                });
                if (window.Appeared.Add(cell.BindingContext ?? cell)) afterRender.Add(() => list.SendCellAppearing(cell));
            }
            var cells = list.TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (var g = 0; g < cells.Count; g++)
                {
                    var group = ((ITemplatedItemsList<Cell>)cells).GetGroup(g);
                    if (group.HeaderContent != null) Cell(group.HeaderContent, g, -1);
                    for (var i = 0; i < group.Count; i++) Cell(group[i], g, i);
                }
            }
            else
            {
                for (var i = 0; i < cells.Count; i++) Cell(cells[i], -1, i);
            }
            if (total > shown) lines.Add(new ScreenLine { Text = "(" + (total - shown) + " more rows: scroll)", Element = list });
        }

        /// <summary>
        /// A CollectionView, CarouselView or another control with ItemsSource and ItemTemplate:
        /// each item gets its view from the template, once, as the platform's list would.
        /// </summary>
        void TemplatedRows(Element owner, IEnumerable items, DataTemplate template, List<ScreenLine> lines)
        {
            var window = WindowOf(owner);
            window.Start();
            var grouped = Get(owner, "IsGrouped") is bool isGrouped && isGrouped;
            var shown = 0;
            var total = 0;
            void Item(object item, DataTemplate itemTemplate, bool header)
            {
                total++;
                if (item == null || itemTemplate == null || shown >= window.Rows) return;
                shown++;
                var view = Realize(owner, item, itemTemplate);
                Place(owner, view, window);
                if (header)
                {
                    var inner = new List<ScreenLine>();
                    Walk(view, inner, view);
                    if (inner.Count > 0) lines.Add(new ScreenLine { Text = "== " + string.Join(" | ", inner.Select(l => l.Text)), Name = string.Join(" ", inner.Select(l => l.Name)), Element = view, Row = view });
                    return;
                }
                Row(lines, view, view, () => Select(owner, item));
            }
            foreach (var item in items.Cast<object>().ToList())
            {
                if (grouped)
                {
                    Item(item, Get(owner, "GroupHeaderTemplate") as DataTemplate, true);
                    foreach (var member in ((IEnumerable)item).Cast<object>().ToList()) Item(member, template, false);
                }
                else Item(item, template, false);
            }
            if (total == 0)
            {
                var empty = Get(owner, "EmptyView");
                if (empty is View emptyView) Walk(emptyView, lines, null);
                else if (empty != null) lines.Add(new ScreenLine { Text = empty.ToString(), Name = empty.ToString(), Element = owner });
            }
            if (total > shown) lines.Add(new ScreenLine { Text = "(" + (total - shown) + " more rows: scroll)", Element = owner });
        }

        View Realize(Element owner, object item, DataTemplate template)
        {
            var views = realized.GetValue(owner, _ => new Dictionary<object, View>());
            if (!views.TryGetValue(item, out var view))
            {
                var chosen = template is DataTemplateSelector selector ? selector.SelectTemplate(item, owner) : template;
                var content = chosen.CreateContent();
                view = content as View ?? (content as ViewCell)?.View;
                view.BindingContext = item;
                view.Parent = owner;
                views[item] = view;
            }
            return view;
        }

        static void Select(Element owner, object item)
        {
            if (owner is SelectableItemsView selectable)
            {
                if (selectable.SelectionMode == SelectionMode.Multiple) selectable.SelectedItems.Add(item);
                else if (selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = item;
                return;
            }
            owner.GetType().GetProperty("SelectedItem")?.SetValue(owner, item);
        }

        IEnumerable<ScreenLine> AllLines() => Lines.SelectMany(l => l.Inner == null ? new[] { l } : new[] { l }.Concat(l.Inner));

        ScreenLine Find(string text, Func<ScreenLine, bool> which)
        {
            // "text #2": the second of the lines that show the text.
            var nth = Regex.Match(text, @"^(.*\S)\s+#(\d+)$");
            var skip = nth.Success ? int.Parse(nth.Groups[2].Value) - 1 : 0;
            if (nth.Success) text = nth.Groups[1].Value;
            var candidates = AllLines().Where(which).ToList();
            return candidates.Where(l => l.Name == text).Skip(skip).FirstOrDefault() ?? candidates.Where(l => string.Equals(l.Name, text, StringComparison.OrdinalIgnoreCase)).Skip(skip).FirstOrDefault()
                ?? candidates.Where(l => l.Name != null && l.Name.Contains(text, StringComparison.OrdinalIgnoreCase)).Skip(skip).FirstOrDefault();
        }

        /// <summary>
        /// Taps the first line showing the text (exactly, else in part), or the n-th with "#n":
        /// the nearest button, tap gesture or command above its view handles it, else the row,
        /// tab or link.
        /// </summary>
        public bool Tap(string text)
        {
            var line = Find(text, l => true);
            if (line == null) return false;
            var element = line.Element;
            for (; element != null && !(element is Page); element = element.Parent)
            {
                if (TapOn(element, line.Element) || (element == line.Element && line.Tap == null && TapOver(element, line.Element))) return true;
                if (element == line.Row) break;
            }
            // A text inside a row taps the row.
            var tap = line.Tap ?? Lines.FirstOrDefault(l => l.Inner != null && l.Inner.Contains(line))?.Tap;
            if (tap == null) return false;
            tap();
            // Gesture views around a row feel the touch too.
            for (element = element?.Parent; element != null && !(element is Page); element = element.Parent)
            {
                if (element is MR.Gestures.AbsoluteLayout gestures) gestures.RaiseTapped(new MR.Gestures.TapEventArgs(PointIn(gestures, line.Element)));
            }
            return true;
        }

        /// <summary>
        /// Where the middle of a view lies within a container, lists' scrolling taken off.
        /// </summary>
        Point PointIn(Element container, Element element)
        {
            var view = element as VisualElement ?? (element as ViewCell)?.View;
            double x = Math.Max(0, view?.Width ?? 0) / 2, y = Math.Max(0, view?.Height ?? 0) / 2;
            for (Element e = view; e != null && e != container; e = e.Parent)
            {
                if (e is VisualElement visual)
                {
                    x += visual.X + visual.TranslationX;
                    y += visual.Y + visual.TranslationY;
                }
                if (e is ListView && windows.TryGetValue(e, out var window)) y -= window.ScrollY;
            }
            return new Point(x, y);
        }

        /// <summary>
        /// Whether the line that a tap on the text would find shows a disabled view.
        /// </summary>
        public bool Disabled(string text) => Find(text, l => true)?.Element is VisualElement view && !view.IsEnabled;

        /// <summary>
        /// A view laid over the touched one (after it among its parent's children, covering its
        /// middle) takes the touch that this one leaves, as the finger meets the view on top.
        /// </summary>
        bool TapOver(Element element, Element touched)
        {
            if (!(element is View view) || !(view.Parent is Layout<View> layout)) return false;
            var middle = view.Bounds.Center;
            return layout.Children.Skip(layout.Children.IndexOf(view) + 1).ToList()
                .Any(over => over.IsVisible && !over.InputTransparent && over.Bounds.Contains(middle) && TapOn(over, touched));
        }

        bool TapOn(Element element, Element touched)
        {
            if (element is VisualElement visual && !visual.IsEnabled) return false;
            switch (element)
            {
                case MR.Gestures.AbsoluteLayout gestures:
                    gestures.RaiseTapped(new MR.Gestures.TapEventArgs(PointIn(gestures, touched)));
                    return true;
                case Button button:
                    button.SendClicked();
                    return true;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return true;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
            }
            var taps = (element as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
            if (taps != null && taps.Count > 0)
            {
                foreach (var tap in taps) tap.SendTapped((View)element);
                return true;
            }
            foreach (var name in new[] { "TappedCommand", "Command" })
            {
                if (Get(element, name) is ICommand command)
                {
                    var parameter = Get(element, name + "Parameter");
                    if (command.CanExecute(parameter)) command.Execute(parameter);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Types into the entry whose placeholder or x:Name is the field.
        /// </summary>
        public bool Type(string field, string text)
        {
            var line = Find(field, l => l.Element != null && Get(l.Element, "Placeholder") != null)
                ?? visited.Where(e => Get(e, "Text") != null || e is Entry || e is Editor).Select(e => new ScreenLine { Element = e, Name = NameOf(e) })
                    .FirstOrDefault(l => string.Equals(l.Name, field, StringComparison.OrdinalIgnoreCase));
            if (line == null) return false;
            line.Element.GetType().GetProperties().First(p => p.Name == "Text" && p.CanWrite).SetValue(line.Element, text);
            return true;
        }

        /// <summary>
        /// The x:Name of a view: the field that holds it in the XAML class around it.
        /// </summary>
        static string NameOf(Element element)
        {
            for (var owner = element.Parent; owner != null; owner = owner.Parent)
            {
                for (var type = owner.GetType(); type != null && type.Assembly != typeof(Element).Assembly; type = type.BaseType)
                {
                    var field = type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(f => typeof(Element).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(owner), element));
                    if (field != null) return field.Name;
                }
            }
            return null;
        }

        /// <summary>
        /// The phone's back: the top page's own handling, else the back button on screen (the
        /// topmost view with a back command), else the router's pop of the top modal.
        /// </summary>
        public bool Back()
        {
            var page = TopPage();
            if (page == null) return false;
            if (page.SendBackButtonPressed()) return true;
            foreach (var element in Enumerable.Reverse(visited))
            {
                // A back or close icon that the view around it taps.
                if (element is Image icon && icon.Source is FileImageSource file && (file.File.Contains("back") || file.File.Contains("close")) && TapOn(icon.Parent, icon)) return true;
                foreach (var name in new[] { "BackButtonCommand", "BackCommand" })
                {
                    if (Get(element, name) is ICommand command && command.CanExecute(null))
                    {
                        command.Execute(null);
                        return true;
                    }
                }
            }
            if (page.Navigation.ModalStack.Count > 0 || Application.Current?.MainPage?.Navigation.ModalStack.Count > 0)
            {
                if (PopModal != null) PopModal();
                else Application.Current.MainPage.Navigation.PopModalAsync();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Scrolls every list on screen down by a window of rows.
        /// </summary>
        public void Scroll()
        {
            foreach (var element in visited)
            {
                if (!windows.TryGetValue(element, out var window)) continue;
                window.ScrollY = window.Tops.Count > 0 ? window.Tops.Last() : 0;
                window.Rows += RowsPerScroll;
                (element as MR.Gestures.ListView)?.RaiseDown();
                (element as ListView)?.SendScrolled(new ScrolledEventArgs(0, window.ScrollY));
                (element as MR.Gestures.ListView)?.RaiseUp();
            }
        }

        /// <summary>
        /// Drags the map on screen until its camera looks at the position.
        /// </summary>
        public bool Pan(double latitude, double longitude)
        {
            var map = visited.OfType<Xamarin.Forms.GoogleMaps.Map>().FirstOrDefault();
            map?.SendPanned(new Xamarin.Forms.GoogleMaps.Position(latitude, longitude));
            return map != null;
        }

        void Browse(WebView web, List<ScreenLine> lines, Element row)
        {
            var browser = browsers.GetValue(web, w =>
            {
                var created = new Browser();
                ((IWebViewController)w).ReloadRequested += (s, e) =>
                {
                    if (created.Url != null) Navigate(w, created, created.Url, WebNavigationEvent.Refresh);
                };
                return created;
            });
            if (!ReferenceEquals(web.Source, browser.Source))
            {
                browser.Source = web.Source;
                if (web.Source is UrlWebViewSource url) afterRender.Add(() => Navigate(web, browser, url.Url, WebNavigationEvent.NewPage));
                if (web.Source is HtmlWebViewSource html) browser.Show(html.BaseUrl, html.Html);
            }
            lines.Add(new ScreenLine { Text = "@ " + (browser.Url ?? "(blank)"), Name = browser.Url, Element = web, Row = row });
            foreach (var text in browser.Texts) lines.Add(new ScreenLine { Text = text, Name = text, Element = web, Row = web });
            foreach (var (text, href) in browser.Links)
            {
                var address = browser.Url != null && Uri.TryCreate(new Uri(browser.Url), href, out var full) ? full.ToString() : href;
                lines.Add(new ScreenLine { Text = "-> " + text, Name = text, Element = web, Row = web, Tap = () => Navigate(web, browser, address, WebNavigationEvent.NewPage) });
            }
        }

        /// <summary>
        /// The browser's part: Navigating for the address and for each redirect, a cancel stops
        /// there; then the page loads and Navigated reports it.
        /// </summary>
        async void Navigate(WebView web, Browser browser, string address, WebNavigationEvent how)
        {
            try
            {
                while (true)
                {
                    var navigating = new WebNavigatingEventArgs(how, new UrlWebViewSource { Url = address }, address);
                    web.SendNavigating(navigating);
                    if (navigating.Cancel) return;
                    if (!address.StartsWith("http://") && !address.StartsWith("https://"))
                    {
                        print("(the browser cannot open " + address + ")");
                        return;
                    }
                    using var response = await http.GetAsync(address);
                    if ((int)response.StatusCode / 100 == 3 && response.Headers.Location != null)
                    {
                        address = new Uri(new Uri(address), response.Headers.Location).ToString();
                        continue;
                    }
                    browser.Show(address, await response.Content.ReadAsStringAsync());
                    web.SendNavigated(new WebNavigatedEventArgs(how, new UrlWebViewSource { Url = address }, address,
                        response.IsSuccessStatusCode ? WebNavigationResult.Success : WebNavigationResult.Failure));
                    return;
                }
            }
            catch (HttpRequestException e)
            {
                browser.Show(address, "<p>" + WebUtility.HtmlEncode(e.Message) + "</p>");
                web.SendNavigated(new WebNavigatedEventArgs(how, new UrlWebViewSource { Url = address }, address, WebNavigationResult.Failure));
            }
        }

        class ListWindow
        {
            public int Rows = RowsPerScroll;
            public double ScrollY;
            public double Bottom;
            public List<double> Tops = new List<double>();
            public HashSet<object> Appeared = new HashSet<object>();

            public void Start()
            {
                Bottom = 0;
                Tops.Clear();
            }
        }

        class Browser
        {
            public WebViewSource Source;
            public string Url;
            public List<string> Texts = new List<string>();
            public List<(string Text, string Href)> Links = new List<(string, string)>();

            /// <summary>
            /// The page's text, a line per block, and its links.
            /// </summary>
            public void Show(string url, string html)
            {
                Url = url;
                html = Regex.Replace(html ?? "", @"<(script|style|head)[^>]*>.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                Links = LinksIn(html);
                var text = Regex.Replace(html, @"<a\s.*?</a>", "\n", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                text = Regex.Replace(text, @"<(br|/p|/div|/li|/h\d|/tr|/title)[^>]*>", "\n", RegexOptions.IgnoreCase);
                Texts = text.Split('\n').Select(Plain).Where(t => t.Length > 0).ToList();
            }

            /// <summary>
            /// The text and address of each link, its address quoted or not.
            /// </summary>
            public static List<(string Text, string Href)> LinksIn(string html) =>
                Regex.Matches(html, @"<a\s[^>]*href\s*=\s*(?:[""']([^""']*)[""']|([^\s>]+))[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase)
                    .Select(m => (Plain(m.Groups[3].Value), WebUtility.HtmlDecode(m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value))).ToList();

            static string Plain(string html) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", " ")), @"\s+", " ").Trim();
        }
    }
}
