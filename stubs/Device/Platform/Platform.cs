// Stands in for Forms.Init and the platform's renderers on a phone: it sets the platform services,
// the device info and the system styles, and, as the renderers would, shows the pages the app puts
// on screen (Appearing/Disappearing, layout at the screen's size), takes the alerts and action
// sheets that Page.DisplayAlert/DisplayActionSheet send, and keeps the notification tray.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Mobile.Stubs.Phone
{
    /// <summary>An alert or action sheet on screen, waiting for the user's answer.</summary>
    public sealed class PendingDialog
    {
        internal AlertArguments Alert;
        internal ActionSheetArguments Sheet;

        public string Title { get { return Alert != null ? Alert.Title : Sheet.Title; } }
        public string Message { get { return Alert != null ? Alert.Message : null; } }
        public bool IsActionSheet { get { return Sheet != null; } }

        /// <summary>The buttons in the order the phone shows them.</summary>
        public IReadOnlyList<string> Buttons
        {
            get
            {
                var buttons = new List<string>();
                if (Alert != null)
                {
                    if (Alert.Accept != null) buttons.Add(Alert.Accept);
                    if (Alert.Cancel != null) buttons.Add(Alert.Cancel);
                }
                else
                {
                    if (Sheet.Destruction != null) buttons.Add(Sheet.Destruction);
                    if (Sheet.Buttons != null) buttons.AddRange(Sheet.Buttons.Where(b => b != null));
                    if (Sheet.Cancel != null) buttons.Add(Sheet.Cancel);
                }
                return buttons;
            }
        }

        /// <summary>Answers with the button; false when the dialog has no such button.</summary>
        internal bool Answer(string button)
        {
            if (Alert != null)
            {
                if (Alert.Accept != null && Matches(Alert.Accept, button)) { Alert.SetResult(true); return true; }
                if (Alert.Cancel != null && Matches(Alert.Cancel, button)) { Alert.SetResult(false); return true; }
                return false;
            }
            var match = Buttons.FirstOrDefault(b => string.Equals(b, button, StringComparison.Ordinal))
                ?? Buttons.FirstOrDefault(b => Matches(b, button));
            if (match == null)
                return false;
            Sheet.SetResult(match);
            return true;
        }

        /// <summary>What the phone's back key does to a dialog: the cancel answer.</summary>
        internal void Dismiss()
        {
            if (Alert != null)
                Alert.SetResult(false);
            else
                Sheet.SetResult(Sheet.Cancel);
        }

        static bool Matches(string text, string wanted)
        {
            return string.Equals((text ?? string.Empty).Trim(), (wanted ?? string.Empty).Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>A notification in the phone's tray; tapping it runs what the app asked for.</summary>
    public sealed class TrayNotification
    {
        public string Title { get; internal set; }
        public string Text { get; internal set; }
        internal Action OnTap;
    }

    /// <summary>
    /// The stand-in platform. Start it once; then create the app on its UI thread
    /// (<see cref="Invoke{T}(Func{T})"/>) and drive it through <see cref="Screen"/>.
    /// </summary>
    public static class Platform
    {
        static readonly object Subscriber = new object();
        static readonly object Gate = new object();
        static readonly ConcurrentQueue<string> PendingOutput = new ConcurrentQueue<string>();
        static readonly List<PendingDialog> Dialogs = new List<PendingDialog>();
        static readonly List<TrayNotification> Tray = new List<TrayNotification>();
        static readonly List<Exception> ErrorList = new List<Exception>();
        static readonly HashSet<Page> Shown = new HashSet<Page>();
        static List<Page> _shownOrder = new List<Page>();
        static bool _closed;

        public static UiLoop Loop { get; private set; }

        public static PlatformServices Services { get; private set; }

        /// <summary>The screen in device-independent units.</summary>
        public static Size ScreenSize
        {
            get { return new Size(360, 640); }
        }

        /// <summary>Where the stand-in phone keeps the app's files (settings SOLNENIA_DATA, default local app data).</summary>
        public static string AppDataFolder { get; set; } = DefaultAppDataFolder();

        /// <summary>The addresses the app asked the phone to open, oldest first.</summary>
        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        public static bool IsClosed
        {
            get { return _closed; }
        }

        /// <summary>The phone's trust store for the platform's own downloads (images); null: the system's roots only.</summary>
        public static System.Net.Security.RemoteCertificateValidationCallback ServerCertificateValidation { get; set; }

        /// <summary>What a `push JSON` command hands the JSON to: the push service stand-in.</summary>
        public static Action<string> PushReceiver { get; set; }

        /// <summary>Exceptions that escaped the app's handlers on the UI thread (a phone would crash).</summary>
        public static IReadOnlyList<Exception> Errors
        {
            get { lock (Gate) return ErrorList.ToList(); }
        }

        /// <summary>
        /// Starts the UI thread and sets Forms' platform pieces. appAssemblies are searched first by
        /// DependencyService (pass the app's assembly). Calling it again changes nothing.
        /// </summary>
        public static void Start(params Assembly[] appAssemblies)
        {
            lock (Gate)
            {
                if (Loop != null)
                    return;
                var loop = new UiLoop();
                loop.UnhandledException += ReportError;
                loop.Idle += SyncScreen;
                Services = new PlatformServices(loop, appAssemblies);
                Loop = loop;
            }
            HttpActivity.Start();
            // An answered request comes back to the UI thread through the thread pool. The screen
            // reads a quiet UI thread as settled, so the pool must not wait to add a thread first.
            int workers, ports;
            ThreadPool.GetMinThreads(out workers, out ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);

            Loop.Invoke(() =>
            {
                Xamarin.Forms.Device.PlatformServices = Services;
                Xamarin.Forms.Device.Info = new StandInDeviceInfo();
                Xamarin.Forms.Device.SetIdiom(TargetIdiom.Phone);
                Xamarin.Forms.Device.SetFlowDirection(FlowDirection.LeftToRight);
                DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();

                MessagingCenter.Subscribe<Page, AlertArguments>(Subscriber, Page.AlertSignalName, (page, args) =>
                {
                    lock (Gate) Dialogs.Add(new PendingDialog { Alert = args });
                });
                MessagingCenter.Subscribe<Page, ActionSheetArguments>(Subscriber, Page.ActionSheetSignalName, (page, args) =>
                {
                    lock (Gate) Dialogs.Add(new PendingDialog { Sheet = args });
                });
            });
        }

        static string DefaultAppDataFolder()
        {
            var setting = Environment.GetEnvironmentVariable("SOLNENIA_DATA");
            if (!string.IsNullOrEmpty(setting))
                return setting;
            var local = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            if (string.IsNullOrEmpty(local))
                local = Path.GetTempPath();
            return Path.Combine(local, "Solnenia");
        }

        static UiLoop RequireLoop()
        {
            var loop = Loop;
            if (loop == null)
                throw new InvalidOperationException("Platform.Start() has not been called.");
            return loop;
        }

        /// <summary>Runs the action on the UI thread and waits for it.</summary>
        public static void Invoke(Action action, bool countsAsActivity = true)
        {
            RequireLoop().Invoke(action, countsAsActivity);
        }

        public static T Invoke<T>(Func<T> func, bool countsAsActivity = true)
        {
            return RequireLoop().Invoke(func, countsAsActivity);
        }

        /// <summary>A line the phone shows outside the app (dialler, browser, tray...); the screen prints it next.</summary>
        public static void Print(string line)
        {
            PendingOutput.Enqueue(line);
        }

        /// <summary>Takes the lines printed since the last call.</summary>
        public static List<string> TakeOutput()
        {
            var lines = new List<string>();
            string line;
            while (PendingOutput.TryDequeue(out line))
                lines.Add(line);
            return lines;
        }

        public static void ReportError(Exception ex)
        {
            lock (Gate) ErrorList.Add(ex);
            var inner = ex is AggregateException aggregate && aggregate.InnerExceptions.Count == 1 ? aggregate.InnerException : ex;
            var frames = (inner.StackTrace ?? string.Empty).Split('\n').Select(f => f.Trim()).Where(f => f.Length > 0).Take(3);
            Print("[app error] " + inner.GetType().FullName + ": " + inner.Message
                + string.Concat(frames.Select(f => Environment.NewLine + "    " + f)));
        }

        public static void OpenUri(Uri uri)
        {
            lock (Gate) OpenedUris.Add(uri);
            Print("[browser] open " + uri);
        }

        /// <summary>The app closed itself: the screen loop ends.</summary>
        public static void Close()
        {
            if (_closed)
                return;
            _closed = true;
            Print("[phone] the app closed");
        }

        /// <summary>
        /// A fresh phone screen for a new App (tests start one after another): the app is open
        /// again, dialogs still waiting are dismissed, and the tray, printed lines, errors and
        /// opened addresses are cleared.
        /// </summary>
        public static void Reset()
        {
            _closed = false;
            foreach (var dialog in PendingDialogs)
                dialog.Dismiss();
            lock (Gate)
            {
                Dialogs.Clear();
                Tray.Clear();
                ErrorList.Clear();
                OpenedUris.Clear();
            }
            TakeOutput();
        }

        // ---- dialogs -------------------------------------------------------------------------

        /// <summary>The alerts and action sheets waiting for an answer, oldest first.</summary>
        public static IReadOnlyList<PendingDialog> PendingDialogs
        {
            get
            {
                lock (Gate)
                {
                    Dialogs.RemoveAll(IsAnswered);
                    return Dialogs.ToList();
                }
            }
        }

        static bool IsAnswered(PendingDialog dialog)
        {
            return dialog.Alert != null ? dialog.Alert.Result.Task.IsCompleted : dialog.Sheet.Result.Task.IsCompleted;
        }

        // ---- notification tray ---------------------------------------------------------------

        public static void Notify(string title, string text, Action onTap)
        {
            lock (Gate) Tray.Add(new TrayNotification { Title = title, Text = text, OnTap = onTap });
        }

        public static IReadOnlyList<TrayNotification> Notifications
        {
            get { lock (Gate) return Tray.ToList(); }
        }

        internal static void RemoveNotification(TrayNotification notification)
        {
            lock (Gate) Tray.Remove(notification);
        }

        // ---- the renderers' part -------------------------------------------------------------

        /// <summary>The page on top: the last modal page, or the application's main page.</summary>
        public static Page TopPage(Application app)
        {
            var main = app?.MainPage;
            if (main == null)
                return null;
            var modals = main.Navigation.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        /// <summary>
        /// The pages a phone has on screen, outermost first: the top page and, inside it, the
        /// master (the drawer's content is built with the page) and detail of a master-detail page,
        /// the current page of a navigation, tabbed or carousel page.
        /// </summary>
        public static List<Page> DisplayedPages(Application app)
        {
            var pages = new List<Page>();
            Expand(TopPage(app), pages);
            return pages;
        }

        static void Expand(Page page, List<Page> pages)
        {
            if (page == null || pages.Contains(page))
                return;
            pages.Add(page);
            switch (page)
            {
                case FlyoutPage flyout:
                    Expand(flyout.Flyout, pages);
                    Expand(flyout.Detail, pages);
                    break;
                case NavigationPage navigation:
                    Expand(navigation.CurrentPage, pages);
                    break;
                case IPageContainer<Page> container:
                    Expand(container.CurrentPage, pages);
                    break;
            }
        }

        /// <summary>
        /// What the renderers do when the UI thread is idle: pages that left the screen disappear,
        /// new ones appear (outermost first), every element on screen is platform-enabled, and the
        /// top page is laid out at the screen's size.
        /// </summary>
        static void SyncScreen()
        {
            var app = Application.Current;
            var displayed = app != null ? DisplayedPages(app) : new List<Page>();

            foreach (var page in _shownOrder.AsEnumerable().Reverse().Where(p => !displayed.Contains(p)).ToList())
            {
                Shown.Remove(page);
                Guard(page.SendDisappearing);
            }
            _shownOrder = _shownOrder.Where(displayed.Contains).ToList();

            if (app != null)
            {
                Guard(() => EnablePlatform(app));
                foreach (var modal in app.MainPage?.Navigation.ModalStack ?? new Page[0])
                    Guard(() => EnablePlatform(modal));
            }

            var top = displayed.FirstOrDefault();
            if (top != null && (top.Bounds.Width != ScreenSize.Width || top.Bounds.Height != ScreenSize.Height))
                Guard(() => top.Layout(new Rectangle(0, 0, ScreenSize.Width, ScreenSize.Height)));

            foreach (var page in displayed)
            {
                if (!Shown.Add(page))
                    continue;
                _shownOrder.Add(page);
                if (page.Bounds.Width <= 0 && page.Parent is Page parent && parent.Bounds.Width > 0)
                    Guard(() => page.Layout(new Rectangle(0, 0, parent.Bounds.Width, parent.Bounds.Height)));
                Guard(page.SendAppearing);
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                ReportError(ex);
            }
        }

        /// <summary>
        /// What creating a renderer does to an element: it is platform-enabled (Forms then sends
        /// its queued alerts and measures it) and its focus requests are granted.
        /// </summary>
        internal static void EnablePlatform(Element element)
        {
            if (element is VisualElement visual && !visual.IsPlatformEnabled)
            {
                visual.FocusChangeRequested += OnFocusChangeRequested;
                visual.IsPlatformEnabled = true;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                EnablePlatform(child);
        }

        static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
        {
            var visual = (VisualElement)sender;
            visual.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, args.Focus);
            args.Result = true;
            // As a phone's picker does, a picker the app focuses (often a hidden one) opens its
            // list of choices: here an action sheet whose answer picks the item.
            if (visual is Picker picker && args.Focus)
            {
                var sheet = new ActionSheetArguments(picker.Title, "Cancel", null, picker.Items.ToList());
                sheet.Result.Task.ContinueWith(answer =>
                {
                    var index = picker.Items.IndexOf(answer.Result);
                    if (index >= 0)
                        picker.SelectedIndex = index;
                    SetFocus(picker, false);
                }, System.Threading.Tasks.TaskContinuationOptions.ExecuteSynchronously);
                lock (Gate) Dialogs.Add(new PendingDialog { Sheet = sheet });
            }
        }

        /// <summary>Gives the element the focus, as a touch in it would, or takes it away.</summary>
        internal static void SetFocus(VisualElement visual, bool focused)
        {
            if (visual.IsFocused != focused)
                visual.SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, focused);
        }
    }
}
