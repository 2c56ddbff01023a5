// Stand-in for the phone's screen and touch input: prints the visible pages as numbered lines and
// turns text commands (tap, type, pick, toggle, swipe, longpress, back, answer, background, wait, show,
// quit) into the calls a platform makes on Xamarin.Forms elements. Used by the host and by the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Syncfusion.SfDataGrid.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceStandIn
{
    public class DeviceCommandException : Exception
    {
        public DeviceCommandException(string message) : base(message) { }
    }

    public sealed class TextDevice
    {
        /// <summary>The running device (one at a time: Xamarin.Forms' platform state is static).</summary>
        public static TextDevice Current { get; private set; }

        readonly TextWriter _output;
        readonly UiThread _ui;
        readonly PlatformServices _services;
        readonly object _printLock = new();
        readonly List<object> _pendingDialogs = new(); // AlertArguments / ActionSheetArguments
        readonly List<Page> _shown = new();
        StringBuilder _transcript;
        List<Line> _lines = new();
        Cell _contextCell;
        Application _app;

        /// <summary>How long a command may keep the UI busy before it counts as hung.</summary>
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>How long the UI must stay quiet to count as idle.</summary>
        public TimeSpan Settle { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>How long the UI must stay quiet while an async handler has not finished.</summary>
        public TimeSpan LongSettle { get; set; } = TimeSpan.FromMilliseconds(1500);

        bool DialogOpen
        {
            get
            {
                lock (_pendingDialogs)
                {
                    return _pendingDialogs.Count > 0;
                }
            }
        }

        public Application App => _app;

        /// <summary>What was printed while the app started: the first screen (before OnStart) and event lines.</summary>
        public string StartOutput { get; private set; }

        TextDevice(string dataFolder, TextWriter output)
        {
            _output = output;
            _ui = new UiThread(e => Print("UNHANDLED: " + e));
            _services = new PlatformServices(_ui, this, dataFolder);
            _ui.Drained = SyncPages;
        }

        /// <summary>Sets up the platform, creates the app on the UI thread, starts it and waits until it is idle.</summary>
        public static TextDevice Start(Func<Application> createApp, string dataFolder, TextWriter output)
        {
            Current?.Stop();
            Directory.CreateDirectory(dataFolder);
            var device = new TextDevice(dataFolder, output);
            Current = device;
            _ = HttpWatch.Instance;
            Device.PlatformServices = device._services;
            Device.Info = new TextDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<IDeserializer>(new PropertiesFile(dataFolder));
            MessagingCenter.Subscribe<Page, AlertArguments>(device, Page.AlertSignalName, (_, a) => device.AddDialog(a));
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(device, Page.ActionSheetSignalName, (_, a) => device.AddDialog(a));
            // As on a phone, the first page is on screen before the app's OnStart runs.
            device._transcript = new StringBuilder();
            device._ui.Invoke(() => device._app = createApp(), device.IdleTimeout);
            device._app.RequestedThemeChanged += (_, e) => device.Print("THEME: " + e.RequestedTheme);
            device.Print(device.Screen());
            device._ui.Invoke(() => device._app.SendStart(), device.IdleTimeout);
            device.WaitIdle();
            device.StartOutput = device.Transcript();
            device._transcript = null;
            return device;
        }

        /// <summary>Sends the app to sleep (it saves its state) and stops the UI thread.</summary>
        public void Stop()
        {
            if (Current != this)
            {
                return;
            }
            try
            {
                _ui.Invoke(() => _app?.SendSleep(), IdleTimeout);
                WaitIdle();
            }
            catch (TimeoutException)
            {
            }
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            _ui.Stop();
            Application.Current = null;
            Current = null;
        }

        /// <summary>Writes a line on the device output (and into the current command's transcript).</summary>
        public void Print(string line)
        {
            lock (_printLock)
            {
                _output.WriteLine(line);
                _output.Flush();
                _transcript?.AppendLine(line);
            }
        }

        /// <summary>The current screen as numbered lines (element numbers refer to the last screen made).</summary>
        public string Screen()
        {
            var lines = _ui.Invoke(Render, IdleTimeout);
            _lines = lines;
            var text = new StringBuilder();
            int n = 0;
            foreach (var line in lines)
            {
                text.AppendLine(line.Target == null ? line.Text : $"{++n,3} {line.Text}");
            }
            return text.ToString();
        }

        /// <summary>
        /// Runs one command line, waits until the UI is idle and returns what was printed: event lines
        /// (EVENT, NOTIFICATION, OPEN URL...) and the new screen. Throws DeviceCommandException for a
        /// wrong command and TimeoutException when the UI does not get idle.
        /// </summary>
        public async Task<string> Command(string line)
        {
            if (Current != this)
            {
                throw new DeviceCommandException("The device is stopped.");
            }
            lock (_printLock)
            {
                _transcript = new StringBuilder();
            }
            try
            {
                var parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                var verb = parts.Length > 0 ? parts[0].ToLowerInvariant() : "show";
                var rest = parts.Length > 1 ? parts[1].Trim() : "";
                if (verb == "quit")
                {
                    Stop();
                    return Transcript();
                }
                if (verb == "wait")
                {
                    await Task.Delay(rest == "" ? 1000 : int.Parse(rest));
                }
                else if (verb != "show")
                {
                    try
                    {
                        // An exception thrown by the app's own handler is printed and the command
                        // still finishes with a new screen, so the app keeps running. On a phone,
                        // an unhandled exception like this would end the app.
                        _ui.Invoke(() => Execute(verb, rest), IdleTimeout);
                    }
                    catch (Exception e) when (!(e is DeviceCommandException || e is TimeoutException))
                    {
                        Print("UNHANDLED: " + e); // thrown by the app's handler, as a platform would report it
                    }
                }
                await Task.Run(WaitIdle);
                Print(Screen());
                return Transcript();
            }
            finally
            {
                lock (_printLock)
                {
                    _transcript = null;
                }
            }
        }

        string Transcript()
        {
            lock (_printLock)
            {
                return _transcript.ToString();
            }
        }

        /// <summary>Reads commands (one a line) until "quit" or the end of input, printing each screen.</summary>
        public void RunConsole(TextReader input)
        {
            Print(Screen());
            string line;
            while (Current == this && (line = input.ReadLine()) != null)
            {
                if (line.Trim() == "" || line.TrimStart().StartsWith("#"))
                {
                    continue;
                }
                Print("> " + line.Trim());
                try
                {
                    Command(line).GetAwaiter().GetResult();
                }
                catch (Exception e) when (e is DeviceCommandException || e is TimeoutException || e is FormatException)
                {
                    Print("ERROR: " + e.Message);
                    if (e is TimeoutException)
                    {
                        Print(Screen());
                    }
                }
            }
            Stop();
        }

        /// <summary>
        /// Waits until no UI work is queued, no request is in flight and no timer is about to fire, for
        /// Settle in a row; for LongSettle while an async handler is still awaiting something (a delay,
        /// background work, or a user's choice) and no alert is open.
        /// </summary>
        public void WaitIdle()
        {
            var deadline = DateTime.UtcNow + IdleTimeout;
            var quietSince = DateTime.UtcNow;
            while (DateTime.UtcNow - quietSince < (_ui.Awaiting && !DialogOpen ? LongSettle : Settle))
            {
                if (DateTime.UtcNow > deadline)
                {
                    throw new TimeoutException($"The app was still busy after {IdleTimeout.TotalSeconds} s.");
                }
                Thread.Sleep(20);
                if (_ui.Busy || HttpWatch.Instance.Busy || ThreadPool.PendingWorkItemCount > 0 || _services.TimerDueWithin(TimeSpan.FromSeconds(1)))
                {
                    quietSince = DateTime.UtcNow;
                }
            }
        }

        void AddDialog(object args)
        {
            lock (_pendingDialogs)
            {
                _pendingDialogs.Add(args);
            }
        }

        // ---------------------------------------------------------------- pages

        /// <summary>
        /// The pages on screen, outer ones first. With laidOut, also the page of a closed drawer: the
        /// phone platforms lay it out (and it appears) with its FlyoutPage, open or not.
        /// </summary>
        List<Page> VisiblePages(bool laidOut = false)
        {
            var pages = new List<Page>();
            void Add(Page page)
            {
                if (page == null)
                {
                    return;
                }
                pages.Add(page);
                switch (page)
                {
                    case FlyoutPage flyout:
                        if (laidOut || flyout.IsPresented || ((IFlyoutPageController)flyout).ShouldShowSplitMode)
                        {
                            Add(flyout.Flyout);
                        }
                        Add(flyout.Detail);
                        break;
                    case IPageContainer<Page> container:
                        Add(container.CurrentPage);
                        break;
                }
            }
            Add(TopPage());
            return pages;
        }

        /// <summary>Every page the app holds (all tabs, stacks, modals): each gets IsPlatformEnabled, as a renderer would set.</summary>
        IEnumerable<Page> AllPages(Page page)
        {
            if (page == null)
            {
                yield break;
            }
            yield return page;
            var children = page switch
            {
                FlyoutPage f => new[] { f.Flyout, f.Detail },
                NavigationPage n => n.Navigation.NavigationStack,
                MultiPage<Page> m => m.Children,
                _ => Enumerable.Empty<Page>(),
            };
            foreach (var child in children.SelectMany(AllPages))
            {
                yield return child;
            }
        }

        /// <summary>Runs on the UI thread whenever its queue runs empty: raises Disappearing/Appearing as pages leave/enter the screen.</summary>
        void SyncPages()
        {
            if (_app == null)
            {
                return;
            }
            var roots = new[] { _app.MainPage }.Concat(_app.NavigationProxy.ModalStack);
            foreach (var page in roots.SelectMany(AllPages))
            {
                page.IsPlatformEnabled = true;
            }
            var visible = VisiblePages(true);
            foreach (var page in _shown.Except(visible).Reverse().ToList())
            {
                _shown.Remove(page);
                page.SendDisappearing();
            }
            foreach (var page in visible.Except(_shown).ToList())
            {
                _shown.Add(page);
                page.IsPlatformEnabled = true;
                page.SendAppearing();
            }
        }

        // ---------------------------------------------------------------- screen

        /// <summary>One printed line; Target is what a command on it acts on (null: not numbered).</summary>
        sealed record Line(string Text, object Target, string Match);

        /// <summary>A row of a Xamarin ListView.</summary>
        sealed record Row(ListView List, int Group, int Index, Cell Cell);

        /// <summary>A tab title of a TabbedPage.</summary>
        sealed record Tab(MultiPage<Page> Owner, Page Page);

        List<Line> Render()
        {
            SyncPages();
            var lines = new List<Line>();
            RenderPage(lines, TopPage());
            lock (_pendingDialogs)
            {
                foreach (var dialog in _pendingDialogs.Take(1))
                {
                    if (dialog is AlertArguments a)
                    {
                        lines.Add(new Line($"ALERT {a.Title}: {a.Message} " + string.Join(" ", new[] { a.Accept, a.Cancel }.Where(t => t != null).Select(t => $"[{t}]")), null, null));
                    }
                    else if (dialog is ActionSheetArguments s)
                    {
                        var buttons = (s.Buttons ?? Enumerable.Empty<string>()).Append(s.Destruction).Append(s.Cancel).Where(b => b != null);
                        lines.Add(new Line($"ACTIONS {s.Title}: " + string.Join(" ", buttons.Select(b => $"[{b}]")), null, null));
                    }
                }
            }
            return lines;
        }

        /// <summary>The top modal page (or popup), else the main page.</summary>
        Page TopPage()
        {
            var modals = _app?.NavigationProxy.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : _app?.MainPage;
        }

        void RenderPage(List<Line> lines, Page page)
        {
            if (page == null)
            {
                return;
            }
            switch (page)
            {
                case FlyoutPage flyout:
                    RenderToolbar(lines, page);
                    if (!((IFlyoutPageController)flyout).ShouldShowSplitMode)
                    {
                        // the navigation bar's menu button
                        lines.Add(new Line(flyout.IsPresented ? "drawer open" : "drawer closed", flyout, "drawer"));
                    }
                    if (flyout.IsPresented || ((IFlyoutPageController)flyout).ShouldShowSplitMode)
                    {
                        RenderPage(lines, flyout.Flyout);
                    }
                    RenderPage(lines, flyout.Detail);
                    return;
                case NavigationPage nav:
                    RenderToolbar(lines, page);
                    RenderPage(lines, nav.CurrentPage);
                    return;
                case MultiPage<Page> multi:
                    lines.Add(new Line(Header(page), null, null));
                    RenderToolbar(lines, page);
                    foreach (var child in multi.Children)
                    {
                        // the current tab is not matched by its title: a text names something to act on
                        lines.Add(new Line((child == multi.CurrentPage ? "tab* " : "tab ") + child.Title, new Tab(multi, child), child == multi.CurrentPage ? null : child.Title));
                    }
                    RenderPage(lines, multi.CurrentPage);
                    return;
            }
            lines.Add(new Line(Header(page), null, null));
            RenderToolbar(lines, page);
            foreach (var child in ((IElementController)page).LogicalChildren)
            {
                RenderElement(lines, child, "");
            }
        }

        static bool IsShown(ToolbarItem item) => item.Text != null || item.IconImageSource != null;

        void RenderToolbar(List<Line> lines, Page page)
        {
            if (!NavigationPage.GetHasNavigationBar(page))
            {
                return; // the page hides its navigation bar, and with it the toolbar
            }
            foreach (var item in page.ToolbarItems.Where(IsShown))
            {
                var text = item.Text ?? SourceText(item.IconImageSource);
                lines.Add(new Line("tool " + text + (item.IsEnabled ? "" : " (disabled)"), item, text));
            }
        }

        static string Header(Page page) =>
            $"== {page.Title} [{page.GetType().Name}]{(page.IsBusy ? " (busy)" : "")} ==";

        void RenderElement(List<Line> lines, Element element, string indent)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            void Add(string text, string match) => lines.Add(new Line(indent + OneLine(text), element, match));
            string name = string.IsNullOrEmpty(element.StyleId) ? "" : " #" + element.StyleId;
            string disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
            switch (element)
            {
                case Label label:
                    var text = label.Text ?? label.FormattedText?.ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        var inGrid = element.Parent is Grid && element.Parent.Parent is SfDataGrid;
                        var italic = inGrid && label.FontAttributes.HasFlag(FontAttributes.Italic) ? " (italic)" : "";
                        Add((inGrid ? $"cell {Grid.GetRow(label)},{Grid.GetColumn(label)} " : "label ") + text + ColorText(label.TextColor) + italic, text);
                    }
                    return;
                case Button button:
                    Add("button " + (button.Text ?? SourceText(button.ImageSource)) + disabled, button.Text);
                    return;
                case ImageButton imageButton:
                    Add("button " + SourceText(imageButton.Source) + disabled, SourceText(imageButton.Source));
                    return;
                case SearchBar search:
                    Add($"search{name}: " + (string.IsNullOrEmpty(search.Text) ? $"({search.Placeholder})" : search.Text) + disabled, search.Text + "\n" + search.Placeholder);
                    return;
                case Entry entry:
                    var value = string.IsNullOrEmpty(entry.Text) ? $"({(string.IsNullOrEmpty(entry.Placeholder) ? "empty" : entry.Placeholder)})" : entry.IsPassword ? new string('*', entry.Text.Length) : entry.Text;
                    Add($"entry{name}: {value}{disabled}", entry.Text + "\n" + entry.Placeholder);
                    return;
                case Editor editor:
                    Add($"editor{name}: " + (string.IsNullOrEmpty(editor.Text) ? $"({editor.Placeholder})" : editor.Text) + disabled, editor.Text + "\n" + editor.Placeholder);
                    return;
                case Switch sw:
                    Add($"switch{name} [{(sw.IsToggled ? "on" : "off")}]{disabled}", null);
                    return;
                case CheckBox check:
                    Add($"checkbox{name} [{(check.IsChecked ? "x" : " ")}]{disabled}", null);
                    return;
                case Picker picker:
                    var selected = picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "(none)";
                    Add($"picker{name}{(string.IsNullOrEmpty(picker.Title) ? "" : " " + picker.Title)}: {selected}{disabled}", picker.Title);
                    return;
                case DatePicker date:
                    Add($"date{name}: {date.Date.ToString(date.Format)}{disabled}", null);
                    return;
                case TimePicker time:
                    Add($"time{name}: {DateTime.Today.Add(time.Time).ToString(time.Format)}{disabled}", null);
                    return;
                case Slider slider:
                    Add($"slider{name}: {slider.Value}", null);
                    return;
                case Stepper stepper:
                    Add($"stepper{name}: {stepper.Value}", null);
                    return;
                case ProgressBar progress:
                    Add($"progress{name}: {progress.Progress:P0}", null);
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                    {
                        Add("busy...", null);
                    }
                    return;
                case Image image:
                    if (image.Source != null)
                    {
                        Add("image " + SourceText(image.Source), SourceText(image.Source));
                    }
                    return;
                case WebView web:
                    var source = web.Source is UrlWebViewSource url ? url.Url : web.Source is HtmlWebViewSource html ? html.Html : null;
                    Add("web " + source, source);
                    return;
                case ListView list:
                    RenderList(lines, list, indent);
                    return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                RenderElement(lines, child, indent);
            }
        }

        void RenderList(List<Line> lines, ListView list, string indent)
        {
            var controller = (IListViewController)list;
            if (controller.HeaderElement is Element header)
            {
                RenderElement(lines, header, indent);
            }
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (list.IsGroupingEnabled)
            {
                for (int g = 0; g < items.Count; g++)
                {
                    var group = items.GetGroup(g);
                    RenderCell(lines, new Row(list, g, -1, group.HeaderContent), indent);
                    for (int i = 0; i < group.Count; i++)
                    {
                        RenderCell(lines, new Row(list, g, i, group[i]), indent + "  ");
                    }
                }
            }
            else
            {
                for (int i = 0; i < items.Count; i++)
                {
                    RenderCell(lines, new Row(list, -1, i, items[i]), indent);
                }
            }
            if (controller.FooterElement is Element footer)
            {
                RenderElement(lines, footer, indent);
            }
        }

        void RenderCell(List<Line> lines, Row row, string indent)
        {
            var cell = row.Cell;
            if (cell == null || row.Index < 0 && cell is ViewCell { View: null })
            {
                return;
            }
            var mark = row.Index < 0 ? "group" : cell.BindingContext != null && cell.BindingContext == row.List.SelectedItem ? "row*" : "row";
            var text = cell switch
            {
                TextCell t => t.Text + (string.IsNullOrEmpty(t.Detail) ? "" : " - " + t.Detail),
                SwitchCell s => $"{s.Text} [{(s.On ? "on" : "off")}]",
                EntryCell e => $"{e.Label}: " + (string.IsNullOrEmpty(e.Text) ? $"({e.Placeholder})" : e.Text),
                _ => "",
            };
            lines.Add(new Line(indent + mark + (text == "" ? "" : " " + text), row, text));
            if (cell is ViewCell viewCell && viewCell.View != null)
            {
                RenderElement(lines, viewCell.View, indent + "  ");
            }
            if (cell == _contextCell)
            {
                foreach (var item in cell.ContextActions)
                {
                    lines.Add(new Line(indent + "  menu " + item.Text, item, item.Text));
                }
            }
        }

        static string ClosureString(Delegate function, int depth)
        {
            var target = function?.Target;
            var values = target?.GetType().GetFields().Select(f => f.GetValue(target)).ToList() ?? new List<object>();
            return values.OfType<string>().FirstOrDefault()
                ?? (depth > 1 ? values.OfType<Delegate>().Select(d => ClosureString(d, depth - 1)).FirstOrDefault(t => t != null) : null);
        }

        /// <summary>
        /// A text colour other than the screen's default (black) as " (name)", e.g. " (blue)", so
        /// texts that pages mark by colour can be told apart.
        /// </summary>
        static string ColorText(Color color)
        {
            if (color == Color.Default || color == Color.Black)
            {
                return "";
            }
            var named = typeof(Color).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                .FirstOrDefault(f => f.FieldType == typeof(Color) && (Color)f.GetValue(null) == color);
            return " (" + (named?.Name.ToLowerInvariant() ?? color.ToHex()) + ")";
        }

        /// <summary>Text on one line: line breaks show as " | ".</summary>
        static string OneLine(string text) => string.Join(" | ", text.Trim().Split('\n').Select(l => l.TrimEnd('\r')));

        static string SourceText(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource stream:
                    // A resource stream keeps the resource id in its closure; any other stream is just "stream".
                    var id = ClosureString(stream.Stream, 3);
                    return id != null ? "resource:" + id : "stream";
                case FontImageSource font:
                    return "glyph:" + font.Glyph;
                default:
                    return source?.ToString();
            }
        }

        // ---------------------------------------------------------------- input

        /// <summary>Runs a command on the UI thread.</summary>
        void Execute(string verb, string rest)
        {
            lock (_pendingDialogs)
            {
                if (_pendingDialogs.Count > 0 && verb != "answer")
                {
                    throw new DeviceCommandException("An alert is open: answer it first.");
                }
            }
            // a row menu opened by the last long press can still be tapped by its text
            var tapTarget = verb == "tap" ? Find(rest) : null;
            if (verb != "longpress")
            {
                _contextCell = null;
            }
            switch (verb)
            {
                case "tap":
                    Tap(tapTarget);
                    break;
                case "type":
                    var (target, text) = FindWithArgument(rest, t => t is InputView or SearchBar or DatePicker or TimePicker or Row { Cell: EntryCell });
                    Type(target, text);
                    break;
                case "pick":
                    var (pickTarget, item) = FindWithArgument(rest, t => t is Picker);
                    Pick(pickTarget, item);
                    break;
                case "toggle":
                    Toggle(Find(rest, t => t is Switch or CheckBox or Button or Row { Cell: SwitchCell }));
                    break;
                case "swipe":
                    var words = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                    var direction = words.Length > 0 && words[0].ToLowerInvariant() == "left" ? SwipeDirection.Left
                        : words.Length > 0 && words[0].ToLowerInvariant() == "right" ? SwipeDirection.Right
                        : throw new DeviceCommandException("swipe left|right [X]");
                    Swipe(direction, words.Length > 1 ? Find(words[1]) : null);
                    break;
                case "longpress":
                    LongPress(Find(rest));
                    break;
                case "back":
                    Back();
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "background":
                    // the user leaves the app and comes back to it
                    _app.SendSleep();
                    _app.SendResume();
                    break;
                default:
                    throw new DeviceCommandException($"Unknown command '{verb}'. Commands: tap X, type X text, pick X item, toggle X, swipe left|right [X], longpress X, back, answer text, background, wait [ms], show, quit.");
            }
        }

        /// <summary>
        /// Finds X: a number on the last screen printed, or an x:Name or a text shown now (exact, then
        /// contained). When X is a label and the command needs another kind of element (accepts), the
        /// first such element after the label is taken: the control it captions.
        /// </summary>
        Line Find(string x, Func<object, bool> accepts = null, bool exactOnly = false)
        {
            if (string.IsNullOrWhiteSpace(x))
            {
                throw new DeviceCommandException("Which element? Give its number, name or text.");
            }
            List<Line> targets;
            int index;
            if (int.TryParse(x, out int number))
            {
                targets = _lines.Where(l => l.Target != null).ToList();
                index = number >= 1 && number <= targets.Count ? number - 1 : throw new DeviceCommandException($"No element {number} on the screen.");
            }
            else
            {
                // A name or text is looked for on the screen as it is now.
                targets = Render().Where(l => l.Target != null).ToList();
                IEnumerable<string> Texts(Line l) => (l.Match ?? "").Split('\n').Select(t => t.Trim()).Where(t => t != "");
                index = targets.FindIndex(l => l.Target is Element e && HasName(e, x));
                index = index >= 0 ? index : targets.FindIndex(l => Texts(l).Any(t => string.Equals(t, x, StringComparison.OrdinalIgnoreCase)));
                index = index >= 0 || exactOnly ? index : targets.FindIndex(l => Texts(l).Any(t => t.Contains(x, StringComparison.OrdinalIgnoreCase)));
                if (index < 0)
                {
                    return exactOnly ? null : throw new DeviceCommandException($"No element '{x}' on the screen.");
                }
            }
            if (accepts != null && !accepts(targets[index].Target) && targets[index].Target is Label)
            {
                return targets.Skip(index + 1).FirstOrDefault(l => accepts(l.Target)) ?? targets[index];
            }
            return targets[index];
        }

        /// <summary>For "type X text" / "pick X item": X is the longest run of first words that names an element exactly, else the first word.</summary>
        (Line, string) FindWithArgument(string rest, Func<object, bool> accepts)
        {
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                throw new DeviceCommandException("Which element? Give its number, name or text.");
            }
            for (int count = words.Length - 1; count >= 1; count--)
            {
                var line = count > 1 ? Find(string.Join(" ", words.Take(count)), accepts, exactOnly: true) : Find(words[0], accepts);
                if (line != null)
                {
                    return (line, string.Join(" ", words.Skip(count)));
                }
            }
            return (Find(words[0], accepts), "");
        }

        static bool HasName(Element element, string name)
        {
            if (element.StyleId == name)
            {
                return true;
            }
            for (Element e = element; e != null; e = e.Parent)
            {
                if (NameScope.GetNameScope(e) is INameScope scope && scope.FindByName(name) == element)
                {
                    return true;
                }
            }
            return false;
        }

        static void CheckEnabled(object target)
        {
            if (target is VisualElement { IsEnabled: false } || target is MenuItem { IsEnabled: false })
            {
                throw new DeviceCommandException("That element is disabled.");
            }
        }

        void Tap(Line line)
        {
            var target = line.Target;
            CheckEnabled(target);
            switch (target)
            {
                case Tab tab:
                    tab.Owner.CurrentPage = tab.Page;
                    return;
                case FlyoutPage flyout:
                    flyout.IsPresented = !flyout.IsPresented;
                    return;
                case MenuItem item:
                    ((IMenuItemController)item).Activate();
                    return;
                case Row row:
                    TapRow(row);
                    return;
                case IButtonController button:
                    button.SendClicked();
                    return;
            }
            for (var e = (Element)target; e != null && !(e is Page); e = e.Parent)
            {
                // Only the first TapGestureRecognizer on the element fires, and its
                // NumberOfTapsRequired is not checked. On a phone, a single tap reaches only
                // recognizers that need one tap, so a double-tap recognizer fires here where a
                // phone would not fire it.
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap)
                {
                    tap.SendTapped(view);
                    return;
                }
                if (e is Cell cell && cell.Parent is ListView list)
                {
                    TapRow(FindRow(list, cell));
                    return;
                }
            }
            switch (target)
            {
                case Switch or CheckBox:
                    Toggle(line);
                    return;
                case InputView or SearchBar or Picker or DatePicker or TimePicker:
                    // This stub neither focuses the control nor raises Focused. On a phone, a tap
                    // on one of these controls focuses it and raises Focused.
                    return; // gets the focus; nothing else happens until typed into
                default:
                    throw new DeviceCommandException($"Nothing happens on a tap on '{line.Text.Trim()}'.");
            }
        }

        static Row FindRow(ListView list, Cell cell)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            if (!list.IsGroupingEnabled)
            {
                return new Row(list, -1, items.IndexOf(cell), cell);
            }
            for (int g = 0; g < items.Count; g++)
            {
                var group = items.GetGroup(g);
                int i = group.IndexOf(cell);
                if (i >= 0)
                {
                    return new Row(list, g, i, cell);
                }
            }
            throw new DeviceCommandException("That row is no longer in its list.");
        }

        static void TapRow(Row row)
        {
            if (row.Index < 0)
            {
                throw new DeviceCommandException("A group header is not a row.");
            }
            if (row.Cell is SwitchCell switchCell)
            {
                switchCell.On = !switchCell.On;
            }
            if (row.Group >= 0)
            {
                row.List.NotifyRowTapped(row.Group, row.Index, row.Cell);
            }
            else
            {
                row.List.NotifyRowTapped(row.Index, row.Cell);
            }
        }

        static void Type(Line line, string text)
        {
            CheckEnabled(line.Target);
            switch (line.Target)
            {
                case Entry entry:
                    if (entry.IsReadOnly)
                    {
                        throw new DeviceCommandException("That entry is read-only.");
                    }
                    // The whole text is set in one assignment, so TextChanged fires once rather
                    // than once per key, and Completed is always raised afterwards. On a phone,
                    // Completed fires only when the user presses the return key.
                    entry.Text = text;
                    ((IEntryController)entry).SendCompleted();
                    return;
                case Editor editor:
                    // Completed is raised as soon as the text is set. On a phone, an Editor raises
                    // Completed only when it loses focus.
                    editor.Text = text;
                    ((IEditorController)editor).SendCompleted();
                    return;
                case SearchBar search:
                    // The search is always submitted right after the text is set. On a phone,
                    // SearchButtonPressed comes only when the user presses the search key, and
                    // TextChanged fires as each key is typed.
                    search.Text = text;
                    ((ISearchBarController)search).OnSearchButtonPressed();
                    return;
                case DatePicker date:
                    // The date is parsed from the typed text in the current culture, so an
                    // unparsable text throws FormatException. On a phone the date comes from the
                    // platform's date dialog and cannot be malformed.
                    date.Date = DateTime.Parse(text).Date;
                    return;
                case TimePicker time:
                    // TimeSpan.Parse expects text such as "14:30". On a phone the time comes from
                    // the platform's time dialog, so there is no text to parse.
                    time.Time = TimeSpan.Parse(text);
                    return;
                case Row { Cell: EntryCell cell }:
                    cell.Text = text;
                    cell.SendCompleted();
                    return;
                default:
                    throw new DeviceCommandException($"Can't type into '{line.Text.Trim()}'.");
            }
        }

        static void Pick(Line line, string item)
        {
            CheckEnabled(line.Target);
            if (!(line.Target is Picker picker))
            {
                throw new DeviceCommandException($"'{line.Text.Trim()}' is not a picker.");
            }
            var index = picker.Items.IndexOf(picker.Items.FirstOrDefault(i => string.Equals(i, item, StringComparison.OrdinalIgnoreCase)));
            if (index < 0 && int.TryParse(item, out int n) && n >= 1 && n <= picker.Items.Count)
            {
                index = n - 1;
            }
            if (index < 0)
            {
                throw new DeviceCommandException($"No item '{item}' in the picker; items: {string.Join(", ", picker.Items)}.");
            }
            // The index is set directly, with no picker dialog opened or closed. On a phone the
            // user chooses from the platform's list, and SelectedIndexChanged follows that choice.
            picker.SelectedIndex = index;
        }

        static void Toggle(Line line)
        {
            CheckEnabled(line.Target);
            switch (line.Target)
            {
                case Switch sw:
                    sw.IsToggled = !sw.IsToggled;
                    return;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return;
                case Row { Cell: SwitchCell cell }:
                    cell.On = !cell.On;
                    return;
                case Button button: // check boxes drawn as buttons toggle on a click
                    ((IButtonController)button).SendClicked();
                    return;
                default:
                    throw new DeviceCommandException($"'{line.Text.Trim()}' can't be toggled.");
            }
        }

        void Swipe(SwipeDirection direction, Line line)
        {
            bool Handles(Element e) => e is View v && v.GestureRecognizers.OfType<SwipeGestureRecognizer>().Any(s => (s.Direction & direction) != 0);
            Element found = null;
            if (line != null)
            {
                for (var e = line.Target as Element ?? (line.Target as Row)?.Cell; e != null && found == null; e = e.Parent)
                {
                    found = Handles(e) ? e : null;
                }
            }
            else
            {
                // No element named: the first thing on the screen that takes the swipe.
                IEnumerable<Element> Walk(Element e) =>
                    e is VisualElement { IsVisible: false } ? Enumerable.Empty<Element>()
                    : new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(Walk));
                found = VisiblePages().Where(p => !(p is IPageContainer<Page> || p is FlyoutPage)).SelectMany(Walk).FirstOrDefault(Handles);
            }
            if (found == null)
            {
                throw new DeviceCommandException($"Nothing takes a swipe {direction.ToString().ToLowerInvariant()} there.");
            }
            var view = (View)found;
            foreach (var swipe in view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => (s.Direction & direction) != 0).ToList())
            {
                swipe.SendSwiped(view, direction);
            }
        }

        void LongPress(Line line)
        {
            for (var e = line.Target as Element ?? (line.Target as Row)?.Cell; e != null; e = e.Parent)
            {
                if (e is SfDataGrid grid && line.Target is View cellView)
                {
                    grid.SendLongPressed(cellView);
                    return;
                }
                if (e is Cell cell && cell.ContextActions.Count > 0)
                {
                    _contextCell = cell; // its menu items show under the row until the next command
                    return;
                }
            }
            throw new DeviceCommandException($"Nothing happens on a long press on '{line.Text.Trim()}'.");
        }

        void Back()
        {
            // An open menu drawer closes first, as the drawer takes the back key before the pages do.
            if (VisiblePages().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented && !((IFlyoutPageController)f).ShouldShowSplitMode) is FlyoutPage drawer)
            {
                drawer.IsPresented = false;
                return;
            }
            if (TopPage().SendBackButtonPressed())
            {
                return;
            }
            if (_app.NavigationProxy.ModalStack.Count > 0)
            {
                // The modal is popped without waiting for the returned task. On Android the
                // platform also pops the top modal on the back key once the page has not handled
                // it.
                _app.MainPage.Navigation.PopModalAsync();
                return;
            }
            Print("BACK: nothing to go back to (the app would close).");
        }

        void Answer(string text)
        {
            object dialog;
            lock (_pendingDialogs)
            {
                dialog = _pendingDialogs.FirstOrDefault() ?? throw new DeviceCommandException("No alert is open.");
            }
            bool Is(string button) => button != null && string.Equals(button, text, StringComparison.OrdinalIgnoreCase);
            switch (dialog)
            {
                case AlertArguments alert when Is(alert.Accept) || Is(alert.Cancel):
                    Remove(dialog);
                    alert.SetResult(Is(alert.Accept));
                    return;
                case ActionSheetArguments sheet:
                    var chosen = (sheet.Buttons ?? Enumerable.Empty<string>()).Append(sheet.Destruction).Append(sheet.Cancel).FirstOrDefault(Is);
                    if (chosen != null)
                    {
                        Remove(dialog);
                        sheet.SetResult(chosen);
                        return;
                    }
                    break;
            }
            throw new DeviceCommandException($"The alert has no button '{text}'.");
        }

        void Remove(object dialog)
        {
            lock (_pendingDialogs)
            {
                _pendingDialogs.Remove(dialog);
            }
        }
    }
}
