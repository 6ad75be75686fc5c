// Stands in for the phone's renderers as far as a reader can see: it walks what is on screen
// (the top page, the drawer when open, dialogs, the notification tray) and writes it as text, and
// keeps, for each thing a finger could touch, the Forms controller call that touch makes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mobile.Stubs.Phone
{
    /// <summary>Something on screen the commands can reach.</summary>
    internal sealed class Target
    {
        public string Kind;                 // button, tap, row, menu, tab, field, picker, switch, notification
        public List<string> Names = new List<string>();
        public bool Enabled = true;
        public Action Tap;
        public Action<string> Type;
        public Func<string, bool> Pick;
        public IReadOnlyList<string> Choices;
        public Action Toggle;
        public object Row;                  // the list row this target is in, if any
        public bool IsRow;
        public string Label;                // how the screen names it in messages

        public bool Matches(string text, bool exact)
        {
            foreach (var name in Names)
            {
                if (string.IsNullOrEmpty(name))
                    continue;
                if (exact ? Snapshot.Same(name, text) : name.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }
            return false;
        }
    }

    /// <summary>One reading of the screen: its text and its targets. Built on the UI thread.</summary>
    internal sealed class Snapshot
    {
        static readonly ConditionalWeakTable<Cell, object> AppearedCells = new ConditionalWeakTable<Cell, object>();
        const int MaxRows = 200;

        readonly List<string> _lines = new List<string>();
        readonly List<Target> _targets = new List<Target>();
        int _images;
        int _unnamed;

        public IReadOnlyList<Target> Targets { get { return _targets; } }
        public IReadOnlyList<PendingDialog> Dialogs { get; private set; }
        public bool Busy { get; private set; }
        public FlyoutPage Drawer { get; private set; }
        public Page Top { get; private set; }

        public string Text
        {
            get { return string.Join(Environment.NewLine, _lines); }
        }

        public static bool Same(string a, string b)
        {
            return string.Equals(Clean(a), Clean(b), StringComparison.OrdinalIgnoreCase);
        }

        public static string Clean(string text)
        {
            if (text == null)
                return string.Empty;
            return Regex.Replace(text, @"\s*(\r\n|\n|\r)\s*", " / ").Trim();
        }

        public static Snapshot Take(Application app)
        {
            var snapshot = new Snapshot();
            snapshot.Build(app);
            return snapshot;
        }

        void Build(Application app)
        {
            Top = Platform.TopPage(app);
            if (Top == null)
                _lines.Add("(nothing on screen)");
            else
                RenderPage(Top);

            foreach (var notification in Platform.Notifications)
            {
                _lines.Add("notification: " + Clean(notification.Title) + (string.IsNullOrEmpty(notification.Text) ? "" : " - " + Clean(notification.Text)));
                _targets.Add(new Target
                {
                    Kind = "notification",
                    Names = { notification.Title, notification.Text, "notification" },
                    Label = "notification " + notification.Title,
                    Tap = () => { Platform.RemoveNotification(notification); notification.OnTap?.Invoke(); }
                });
            }

            Dialogs = Platform.PendingDialogs;
            foreach (var dialog in Dialogs)
            {
                _lines.Add(dialog.IsActionSheet ? "-- choose: " + Clean(dialog.Title) + " --" : "-- alert: " + Clean(dialog.Title) + " --");
                if (!string.IsNullOrEmpty(dialog.Message))
                    _lines.Add(Clean(dialog.Message));
                _lines.Add("answer: " + string.Join(" ", dialog.Buttons.Select(b => "[" + Clean(b) + "]")));
            }
        }

        // ---- pages ---------------------------------------------------------------------------

        void RenderPage(Page page)
        {
            var chain = new List<Page>();
            var tabLines = new List<string>();
            var p = page;
            while (p != null)
            {
                chain.Add(p);
                if (p is FlyoutPage flyout)
                {
                    if (Drawer == null)
                        Drawer = flyout;
                    if (flyout.IsPresented && flyout.Flyout != null)
                    {
                        _lines.Add("-- menu (open) --");
                        RenderPage(flyout.Flyout);
                        _lines.Add("-- end of menu --");
                    }
                    p = flyout.Detail;
                }
                else if (p is NavigationPage navigation)
                {
                    p = navigation.CurrentPage;
                }
                else if (p is MultiPage<Page> multi)
                {
                    var tabs = new List<string>();
                    foreach (var child in multi.Children)
                    {
                        var title = string.IsNullOrEmpty(child.Title) ? child.GetType().Name : child.Title;
                        tabs.Add(child == multi.CurrentPage ? "[*" + Clean(title) + "*]" : "[" + Clean(title) + "]");
                        _targets.Add(new Target { Kind = "tab", Names = { title }, Label = "tab " + title, Tap = () => multi.CurrentPage = child });
                    }
                    tabLines.Add("tabs: " + string.Join(" ", tabs));
                    p = multi.CurrentPage;
                }
                else
                {
                    break;
                }
            }

            var leaf = chain[chain.Count - 1];
            var nav = chain.OfType<NavigationPage>().LastOrDefault();
            // The back marker depends only on the navigation stack's depth.
            // NavigationPage.SetHasBackButton(page, false) is ignored here, although on a phone it
            // hides the back button.
            var back = nav != null && nav.Navigation.NavigationStack.Count > 1 ? "< " : "";
            _lines.Add("== " + back + Clean(string.IsNullOrEmpty(leaf.Title) ? leaf.GetType().Name : leaf.Title) + " ==");
            _lines.AddRange(tabLines);

            // Secondary toolbar items are listed inline after the primary ones. On a phone they
            // sit in an overflow menu behind a button of their own.
            var toolbar = chain.SelectMany(c => c.ToolbarItems).Distinct()
                .OrderBy(t => t.Order == ToolbarItemOrder.Secondary ? 1 : 0).ThenBy(t => t.Priority).ToList();
            if (toolbar.Count > 0)
            {
                var parts = new List<string>();
                foreach (var item in toolbar)
                {
                    var name = MenuItemName(item);
                    parts.Add("[" + name + "]" + (item.IsEnabled ? "" : " (disabled)"));
                    _targets.Add(MenuTarget(item, name, null));
                }
                _lines.Add("toolbar: " + string.Join(" ", parts));
            }

            if (chain.Any(c => c.IsBusy))
            {
                Busy = true;
                _lines.Add("(busy)");
            }

            if (leaf is ContentPage content)
                RenderView(content.Content, new Context());
            else if (leaf is TemplatedPage templated)
                foreach (var child in ((IElementController)templated).LogicalChildren.OfType<View>())
                    RenderView(child, new Context());
        }

        static string MenuItemName(MenuItem item)
        {
            if (!string.IsNullOrEmpty(item.Text))
                return Clean(item.Text);
            if (item.IconImageSource is FileImageSource file && !string.IsNullOrEmpty(file.File))
                return file.File;
            return "menu item";
        }

        Target MenuTarget(MenuItem item, string name, object row)
        {
            var names = new List<string> { name };
            if (item.IconImageSource is FileImageSource file && !string.IsNullOrEmpty(file.File))
                names.Add(file.File);
            return new Target
            {
                Kind = "menu",
                Names = names,
                Label = "[" + name + "]",
                Enabled = item.IsEnabled,
                Row = row,
                Tap = () => ((IMenuItemController)item).Activate()
            };
        }

        // ---- views ---------------------------------------------------------------------------

        sealed class Context
        {
            public bool InTappable;         // labels are already part of a tappable line
            public List<string> RowParts;   // collecting a list row's texts instead of lines
            public object Row;
        }

        void Emit(Context ctx, string line)
        {
            if (ctx.RowParts != null)
                ctx.RowParts.Add(line);
            else
                _lines.Add(line);
        }

        void Add(Target target, Context ctx)
        {
            if (target.Row == null)
                target.Row = ctx.Row;
            _targets.Add(target);
        }

        static bool IsShown(VisualElement view)
        {
            return view != null && view.IsVisible;
        }

        static IEnumerable<View> ChildViews(Element element)
        {
            if (element is ILayoutController layout)
                return layout.Children.OfType<View>();
            return Enumerable.Empty<View>();
        }

        static List<TapGestureRecognizer> Taps(View view)
        {
            return view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
        }

        /// <summary>
        /// A touchable region: the view's own tap gestures, or those of a bare box laid over its
        /// content (a hit box) among its children.
        /// </summary>
        static Action TapAction(View view)
        {
            var own = Taps(view);
            if (own.Count > 0)
                return () => { foreach (var tap in own.ToList()) tap.SendTapped(view); };
            foreach (var child in ChildViews(view))
            {
                if (child is BoxView box && IsShown(box))
                {
                    var boxTaps = Taps(box);
                    if (boxTaps.Count > 0)
                        return () => { foreach (var tap in boxTaps.ToList()) tap.SendTapped(box); };
                }
            }
            return null;
        }

        static string LabelText(Label label)
        {
            var text = label.FormattedText != null ? label.FormattedText.ToString() : label.Text;
            return Clean(text);
        }

        /// <summary>The composite fields (a float-label entry or picker): a view with a Placeholder that holds the real control.</summary>
        static string CompositePlaceholder(View view)
        {
            if (view is InputView || view is Picker)
                return null;
            var property = view.GetType().GetProperty("Placeholder");
            if (property == null || property.PropertyType != typeof(string))
                return null;
            return property.GetValue(view) as string ?? string.Empty;
        }

        static T FindInside<T>(View view) where T : View
        {
            foreach (var child in ChildViews(view))
            {
                if (child is T found)
                    return found;
                var inner = FindInside<T>(child);
                if (inner != null)
                    return inner;
            }
            return null;
        }

        void RenderView(View view, Context ctx)
        {
            if (!IsShown(view))
                return;

            var composite = CompositePlaceholder(view);
            if (composite != null)
            {
                var innerEntry = (View)FindInside<Entry>(view) ?? FindInside<Editor>(view);
                var innerPicker = FindInside<Picker>(view);
                if (innerEntry != null)
                {
                    RenderField((InputView)innerEntry, composite, ctx, view);
                    return;
                }
                if (innerPicker != null)
                {
                    RenderPicker(innerPicker, composite, ctx, view);
                    return;
                }
            }

            switch (view)
            {
                case Button button:
                    RenderButton(button, ctx);
                    return;
                case ImageButton imageButton:
                {
                    var name = "image " + (++_images);
                    Emit(ctx, "(" + name + ")" + (imageButton.IsEnabled ? "" : " (disabled)"));
                    Add(new Target { Kind = "button", Names = { name, "(" + name + ")" }, Label = "(" + name + ")", Enabled = imageButton.IsEnabled, Tap = imageButton.SendClicked }, ctx);
                    return;
                }
                case SearchBar search:
                    RenderField(search, null, ctx, null);
                    return;
                case Entry entry:
                    RenderField(entry, null, ctx, null);
                    return;
                case Editor editor:
                    RenderField(editor, null, ctx, null);
                    return;
                case Picker picker:
                    RenderPicker(picker, null, ctx, null);
                    return;
                case DatePicker datePicker:
                    RenderDatePicker(datePicker, ctx);
                    return;
                case TimePicker timePicker:
                    RenderTimePicker(timePicker, ctx);
                    return;
                case Switch toggle:
                    RenderSwitch(toggle, ctx);
                    return;
                case CheckBox check:
                    RenderSwitch(check, ctx);
                    return;
                case ActivityIndicator indicator:
                    if (indicator.IsRunning)
                    {
                        Busy = true;
                        Emit(ctx, "(busy)");
                    }
                    return;
                case WebView web:
                    RenderWebView(web, ctx);
                    return;
                case ListView list:
                    RenderList(list, ctx);
                    return;
            }

            var tap = TapAction(view);
            if (tap != null && !ctx.InTappable)
            {
                var texts = new List<string>();
                CollectTexts(view, texts);
                var names = new List<string>(texts);
                string line;
                if (texts.Count > 0)
                {
                    line = (ctx.RowParts != null ? "" : "> ") + string.Join(" | ", texts);
                }
                else
                {
                    var name = (HasImage(view) ? "image " : "area ") + (++_images);
                    names.Add(name);
                    names.Add("(" + name + ")");
                    line = "(" + name + ")";
                }
                if (!view.IsEnabled)
                    line += " (disabled)";
                Emit(ctx, line);
                Add(new Target { Kind = "tap", Names = names, Label = line, Enabled = view.IsEnabled, Tap = tap }, ctx);

                // Controls inside the region still take their own touches, and so does a further hit
                // box beside the region's own (a row's secondary icon).
                var inner = new Context { InTappable = true, RowParts = ctx.RowParts, Row = ctx.Row };
                var region = Taps(view).Count > 0 ? null : ChildViews(view).FirstOrDefault(c => c is BoxView && IsShown(c) && Taps(c).Count > 0);
                foreach (var child in ChildViews(view))
                    RenderView(child, child != region && child is BoxView && Taps(child).Count > 0 ? ctx : inner);
                return;
            }

            if (view is Label label)
            {
                if (!ctx.InTappable)
                {
                    var text = LabelText(label);
                    if (text.Length > 0)
                        Emit(ctx, text);
                }
                return;
            }

            foreach (var child in ChildViews(view))
                RenderView(child, ctx);
        }

        static bool HasImage(View view)
        {
            if (view is Image)
                return true;
            return ChildViews(view).Any(c => IsShown(c) && HasImage(c));
        }

        /// <summary>The texts a region shows: its labels, not those of controls inside it with touches of their own.</summary>
        static void CollectTexts(View view, List<string> texts)
        {
            if (!IsShown(view))
                return;
            if (view is Label label)
            {
                var text = LabelText(label);
                if (text.Length > 0)
                    texts.Add(text);
                return;
            }
            if (view is Button || view is InputView || view is Picker || view is ListView || view is WebView)
                return;
            foreach (var child in ChildViews(view))
            {
                if (child is Label || TapAction(child) == null)
                    CollectTexts(child, texts);
            }
        }

        void RenderButton(Button button, Context ctx)
        {
            var text = Clean(button.Text);
            if (text.Length == 0)
                text = button.ImageSource is FileImageSource file && !string.IsNullOrEmpty(file.File) ? file.File : "button " + (++_unnamed);
            Emit(ctx, "[" + text + "]" + (button.IsEnabled ? "" : " (disabled)"));
            Add(new Target { Kind = "button", Names = { text }, Label = "[" + text + "]", Enabled = button.IsEnabled, Tap = button.SendClicked }, ctx);
        }

        void RenderField(InputView input, string placeholder, Context ctx, View outer)
        {
            var own = input is Entry entry ? entry.Placeholder : input is Editor editor ? editor.Placeholder : input is SearchBar bar ? bar.Placeholder : null;
            var names = new List<string>();
            if (!string.IsNullOrEmpty(placeholder)) names.Add(Clean(placeholder));
            if (!string.IsNullOrEmpty(own)) names.Add(Clean(own));
            if (names.Count == 0)
                names.Add(input is SearchBar ? "search" : "field " + (++_unnamed));
            var name = names[0];

            var text = input.Text ?? string.Empty;
            if (input is Entry secret && secret.IsPassword)
                text = new string('*', text.Length);
            var enabled = input.IsEnabled && (outer == null || outer.IsEnabled) && !input.IsReadOnly;
            Emit(ctx, name + ": " + Clean(text) + (enabled ? "" : " (disabled)"));

            Action tap;
            if (input is SearchBar searchBar)
                tap = searchBar.OnSearchButtonPressed;
            else if (input is Entry completing)
                tap = completing.SendCompleted;
            else
                tap = () => { };
            Add(new Target
            {
                Kind = "field",
                Names = names,
                Label = name,
                Enabled = enabled,
                Type = value =>
                {
                    // The whole value is assigned to Text in one step, so TextChanged fires once
                    // with the final text. On a phone, typing raises it once per keystroke.
                    Platform.SetFocus(input, true);
                    input.Text = value;
                    Platform.SetFocus(input, false);
                },
                Tap = tap
            }, ctx);
        }

        static IReadOnlyList<string> PickerItems(Picker picker)
        {
            return picker.Items.Select(Clean).ToList();
        }

        void RenderPicker(Picker picker, string placeholder, Context ctx, View outer)
        {
            var names = new List<string>();
            if (!string.IsNullOrEmpty(placeholder)) names.Add(Clean(placeholder));
            if (!string.IsNullOrEmpty(picker.Title)) names.Add(Clean(picker.Title));
            if (names.Count == 0) names.Add("picker " + (++_unnamed));
            var name = names[0];
            var items = PickerItems(picker);
            var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < items.Count ? items[picker.SelectedIndex] : "";
            var enabled = picker.IsEnabled && (outer == null || outer.IsEnabled);
            Emit(ctx, name + ": " + selected + (enabled ? "" : " (disabled)"));
            Add(new Target
            {
                Kind = "picker",
                Names = names,
                Label = name,
                Enabled = enabled,
                Choices = items,
                Pick = wanted =>
                {
                    var index = IndexOf(items, wanted);
                    if (index < 0)
                        return false;
                    Platform.SetFocus(picker, true);
                    picker.SelectedIndex = index;
                    Platform.SetFocus(picker, false);
                    return true;
                }
            }, ctx);
        }

        static int IndexOf(IReadOnlyList<string> items, string wanted)
        {
            for (var i = 0; i < items.Count; i++)
                if (Same(items[i], wanted))
                    return i;
            var partial = Enumerable.Range(0, items.Count).Where(i => items[i].IndexOf(wanted.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return partial.Count == 1 ? partial[0] : -1;
        }

        void RenderDatePicker(DatePicker picker, Context ctx)
        {
            var name = "date " + (++_unnamed);
            var format = string.IsNullOrEmpty(picker.Format) ? "yyyy-MM-dd" : picker.Format;
            Emit(ctx, name + ": " + picker.Date.ToString(format));
            Add(new Target
            {
                Kind = "picker",
                Names = { name },
                Label = name,
                Enabled = picker.IsEnabled,
                Pick = wanted =>
                {
                    DateTime date;
                    if (!DateTime.TryParse(wanted, out date))
                        return false;
                    picker.Date = date.Date;
                    return true;
                }
            }, ctx);
        }

        void RenderTimePicker(TimePicker picker, Context ctx)
        {
            var name = "time " + (++_unnamed);
            // The time is always written as hours:minutes and picker.Format is ignored, whereas a
            // phone's time picker shows the time in that format.
            Emit(ctx, name + ": " + picker.Time.ToString(@"hh\:mm"));
            Add(new Target
            {
                Kind = "picker",
                Names = { name },
                Label = name,
                Enabled = picker.IsEnabled,
                Pick = wanted =>
                {
                    TimeSpan time;
                    if (!TimeSpan.TryParse(wanted, out time))
                        return false;
                    picker.Time = time;
                    return true;
                }
            }, ctx);
        }

        /// <summary>A switch is named by the text beside it: the labels that share its row.</summary>
        void RenderSwitch(View toggle, Context ctx)
        {
            var texts = new List<string>();
            for (Element parent = toggle.Parent; parent is View holder && texts.Count == 0; parent = parent.Parent)
            {
                foreach (var sibling in ChildViews(holder))
                    if (sibling != toggle && !(sibling is Switch) && !(sibling is CheckBox))
                        CollectTexts(sibling, texts);
                if (holder is ListView || parent.Parent is Page)
                    break;
            }
            var name = texts.Count > 0 ? texts[0] : "switch " + (++_unnamed);
            var on = toggle is Switch sw ? sw.IsToggled : ((CheckBox)toggle).IsChecked;
            Emit(ctx, "switch " + name + ": " + (on ? "on" : "off") + (toggle.IsEnabled ? "" : " (disabled)"));
            Add(new Target
            {
                Kind = "switch",
                Names = texts.Count > 0 ? texts : new List<string> { name },
                Label = "switch " + name,
                Enabled = toggle.IsEnabled,
                Toggle = () =>
                {
                    if (toggle is Switch s) s.IsToggled = !s.IsToggled;
                    else ((CheckBox)toggle).IsChecked = !((CheckBox)toggle).IsChecked;
                }
            }, ctx);
        }

        void RenderWebView(WebView web, Context ctx)
        {
            switch (web.Source)
            {
                case UrlWebViewSource url:
                    Emit(ctx, "web: " + url.Url);
                    break;
                case HtmlWebViewSource html:
                    var text = Regex.Replace(html.Html ?? string.Empty, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    text = System.Net.WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]+>", " "));
                    text = Regex.Replace(text, @"\s+", " ").Trim();
                    // A page given as HTML is shown only as its text with the tags stripped, cut
                    // at 300 characters. Nothing renders it, and no script in it runs.
                    Emit(ctx, "web: (page) " + (text.Length > 300 ? text.Substring(0, 300) + "..." : text));
                    break;
                default:
                    Emit(ctx, "web: (blank)");
                    break;
            }
        }

        // ---- lists ---------------------------------------------------------------------------

        void RenderList(ListView list, Context ctx)
        {
            if (list.IsRefreshing)
            {
                Busy = true;
                Emit(ctx, "(refreshing)");
            }

            RenderListPart(list.Header, list.HeaderTemplate, ctx);

            var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var rows = 0;
            if (list.IsGroupingEnabled)
            {
                // Rows stop at MaxRows (200) in all, where a phone's list would scroll on to the
                // rest. For a grouped list, total is -1, so no "more rows" line appears even when
                // rows were left out.
                for (var g = 0; g < templated.Count && rows < MaxRows; g++)
                {
                    var group = templated.GetGroup(g);
                    var header = group.HeaderContent;
                    if (header != null)
                    {
                        var headerTexts = CellTexts(header, null);
                        if (headerTexts.Count > 0)
                            Emit(ctx, "# " + string.Join(" | ", headerTexts));
                    }
                    var count = group.Count;
                    for (var i = 0; i < count && rows < MaxRows; i++, rows++)
                    {
                        var groupIndex = g;
                        var index = i;
                        RenderRow(list, group[i], ctx, cell => list.NotifyRowTapped(groupIndex, index, cell));
                    }
                }
            }
            else
            {
                for (var i = 0; i < templated.Count && rows < MaxRows; i++, rows++)
                {
                    var index = i;
                    RenderRow(list, templated[i], ctx, cell => list.NotifyRowTapped(index, cell));
                }
            }
            var total = list.IsGroupingEnabled ? -1 : templated.Count;
            if (total > rows)
                Emit(ctx, "  ... " + (total - rows) + " more rows");

            RenderListPart(list.Footer, list.FooterTemplate, ctx);
        }

        void RenderListPart(object part, DataTemplate template, Context ctx)
        {
            if (part == null)
                return;
            if (part is View view)
            {
                RenderView(view, ctx);
                return;
            }
            if (template != null)
                return;
            var text = Clean(part.ToString());
            if (text.Length > 0)
                Emit(ctx, text);
        }

        void RenderRow(ListView list, Cell cell, Context ctx, Action<Cell> rowTapped)
        {
            if (cell == null || (cell is ViewCell vc && vc.View != null && !vc.View.IsVisible))
                return;
            // Appearing is sent once per Cell object for as long as the cell lives. A phone's list
            // sends it again each time a recycled or scrolled-away cell comes back into view.
            if (!AppearedCells.TryGetValue(cell, out _))
            {
                AppearedCells.Add(cell, null);
                Platform.EnablePlatform(cell);
                cell.SendAppearing();
            }

            var texts = CellTexts(cell, cell);
            var line = "  - " + string.Join(" | ", texts);
            var actions = cell.ContextActions;
            if (actions.Count > 0)
            {
                line += "  {" + string.Join(", ", actions.Select(MenuItemName)) + "}";
                foreach (var action in actions)
                    _targets.Add(MenuTarget(action, MenuItemName(action), cell));
            }
            if (ctx.RowParts != null)
                ctx.RowParts.Add(line.Trim());
            else
                _lines.Add(line);

            var enabled = list.IsEnabled && cell.IsEnabled;
            _targets.Add(new Target
            {
                Kind = "row",
                Names = AllTexts(cell),
                Label = "row " + string.Join(" | ", texts),
                Enabled = enabled,
                IsRow = true,
                Row = cell,
                Tap = () => rowTapped(cell)
            });
        }

        /// <summary>Every text a row shows, to find the row by.</summary>
        static List<string> AllTexts(Cell cell)
        {
            var texts = new List<string>();
            switch (cell)
            {
                case TextCell textCell:
                    texts.Add(Clean(textCell.Text));
                    texts.Add(Clean(textCell.Detail));
                    break;
                case SwitchCell switchCell:
                    texts.Add(Clean(switchCell.Text));
                    break;
                case EntryCell entryCell:
                    texts.Add(Clean(entryCell.Label));
                    break;
                case ViewCell viewCell:
                    AddTexts(viewCell.View, texts);
                    break;
            }
            return texts.Where(t => t.Length > 0).ToList();
        }

        static void AddTexts(View view, List<string> texts)
        {
            if (!IsShown(view))
                return;
            if (view is Label label)
                texts.Add(LabelText(label));
            else if (view is Button button)
                texts.Add(Clean(button.Text));
            foreach (var child in ChildViews(view))
                AddTexts(child, texts);
        }

        /// <summary>The texts a cell shows; the controls inside it become targets of that row.</summary>
        List<string> CellTexts(Cell cell, object row)
        {
            var texts = new List<string>();
            switch (cell)
            {
                case TextCell textCell:
                    if (!string.IsNullOrEmpty(textCell.Text)) texts.Add(Clean(textCell.Text));
                    if (!string.IsNullOrEmpty(textCell.Detail)) texts.Add(Clean(textCell.Detail));
                    break;
                case SwitchCell switchCell:
                    texts.Add(Clean(switchCell.Text) + ": " + (switchCell.On ? "on" : "off"));
                    break;
                case EntryCell entryCell:
                    texts.Add(Clean(entryCell.Label) + ": " + Clean(entryCell.Text));
                    break;
                case ViewCell viewCell:
                    if (viewCell.View != null)
                        RenderView(viewCell.View, new Context { RowParts = texts, Row = row });
                    break;
            }
            return texts;
        }
    }
}
