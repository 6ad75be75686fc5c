// Stands in for the phone's display and touch: it prints what is on screen and carries out text
// commands through Forms' own controller calls (Button.SendClicked, Entry.SendCompleted,
// TapGestureRecognizer.SendTapped, ListView.NotifyRowTapped, MenuItem Activate, Page.SendBackButtonPressed)
// so the app's handlers run as they would under a finger.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Mobile.Stubs.Phone
{
    /// <summary>
    /// The text screen. Commands, one a line: show, tap TEXT, type FIELD TEXT, pick FIELD ITEM,
    /// toggle TEXT, answer BUTTON, menu, back, push JSON, quit. Where several things match, `#N`
    /// at the end picks the Nth (tap Delete #2). After each command the screen waits for the app to
    /// settle, then prints the device's messages and the screen.
    /// </summary>
    public sealed class Screen
    {
        public const string Help =
            "commands: show | tap TEXT | type FIELD TEXT | pick FIELD ITEM | toggle TEXT | answer BUTTON | menu | back | push JSON | quit";

        readonly TextWriter _output;

        /// <param name="output">Where each command's text is written as well as returned (null: returned only).</param>
        public Screen(TextWriter output = null)
        {
            _output = output;
        }

        /// <summary>How long the UI thread must have nothing to do before the screen is printed.</summary>
        public TimeSpan QuietTime { get; set; } = TimeSpan.FromMilliseconds(300);

        /// <summary>The longest wait for the app to settle (requests in flight, busy indicators).</summary>
        public TimeSpan SettleTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>True once `quit` was given or the app closed itself.</summary>
        public bool Closed
        {
            get { return _quit || Platform.IsClosed; }
        }

        bool _quit;

        /// <summary>Runs one command, waits for the app to settle, and returns (and writes) what the screen prints.</summary>
        public string Run(string command)
        {
            var loop = Platform.Loop;
            if (loop == null)
                throw new InvalidOperationException("Platform.Start() has not been called.");
            if (loop.IsLoopThread)
                throw new InvalidOperationException("Screen.Run waits for the UI thread, so it can't run on it.");

            var feedback = new List<string>();
            command = (command ?? string.Empty).Trim();
            var space = command.IndexOf(' ');
            var verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            var rest = space < 0 ? string.Empty : command.Substring(space + 1).Trim();

            try
            {
                switch (verb)
                {
                    case "":
                    case "show":
                        break;
                    case "tap":
                        OnScreen(feedback, s => Tap(s, rest, feedback));
                        break;
                    case "type":
                        OnScreen(feedback, s => Type(s, rest, feedback));
                        break;
                    case "pick":
                        OnScreen(feedback, s => Pick(s, rest, feedback));
                        break;
                    case "toggle":
                        OnScreen(feedback, s => Toggle(s, rest, feedback));
                        break;
                    case "answer":
                        Platform.Invoke(() => Answer(rest, feedback));
                        break;
                    case "menu":
                        OnScreen(feedback, s => Menu(s, feedback));
                        break;
                    case "back":
                        Platform.Invoke(() => Back(feedback));
                        break;
                    case "push":
                        Push(rest, feedback);
                        break;
                    case "quit":
                    case "exit":
                        _quit = true;
                        Platform.Invoke(() => Application.Current?.SendSleep());
                        return Write("bye");
                    case "help":
                    case "?":
                        feedback.Add(Help);
                        break;
                    default:
                        feedback.Add("unknown command '" + verb + "'; " + Help);
                        break;
                }
            }
            catch (Exception ex)
            {
                Platform.ReportError(ex);
            }

            if (!Settle())
                feedback.Add("(the app is still busy)");
            return Write(Render(feedback));
        }

        /// <summary>Prints the screen: the same as Run("show").</summary>
        public string Show()
        {
            return Run("show");
        }

        /// <summary>Waits until the screen shows the text (or the timeout passes) and returns the screen.</summary>
        public string WaitFor(string text, TimeSpan? timeout = null)
        {
            var limit = Stopwatch.StartNew();
            var wait = timeout ?? SettleTimeout;
            string screen;
            do
            {
                Settle();
                screen = Platform.Invoke(() => Snapshot.Take(Application.Current).Text, countsAsActivity: false);
                if (screen.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    break;
                Thread.Sleep(50);
            }
            while (limit.Elapsed < wait);
            return Write(Render(new List<string>()));
        }

        /// <summary>Reads commands until quit, the end of the input, or the app closing; prints the screen first.</summary>
        public void RunLoop(TextReader input, bool echo = false)
        {
            Run("show");
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                if (echo)
                    _output?.WriteLine("> " + line);
                Run(line);
            }
        }

        /// <summary>
        /// Waits until the UI thread has been idle for QuietTime with no request in flight and
        /// nothing busy on screen (or a dialog waiting for an answer); false after SettleTimeout.
        /// </summary>
        public bool Settle()
        {
            var loop = Platform.Loop;
            var clock = Stopwatch.StartNew();
            Thread.Sleep(20);
            while (true)
            {
                if (loop.Pending == 0 && loop.QuietMilliseconds >= QuietTime.TotalMilliseconds && HttpActivity.InFlight == 0)
                {
                    // A dialog waits for the user, so whatever is busy behind it is done for now.
                    var settled = Platform.Invoke(() =>
                    {
                        var snapshot = Snapshot.Take(Application.Current);
                        return !snapshot.Busy || snapshot.Dialogs.Count > 0;
                    }, countsAsActivity: false);
                    if (settled)
                        return true;
                }
                if (clock.Elapsed >= SettleTimeout)
                    return false;
                Thread.Sleep(25);
            }
        }

        string Render(List<string> feedback)
        {
            var screen = Platform.Invoke(() => Snapshot.Take(Application.Current).Text, countsAsActivity: false);
            var text = new StringBuilder();
            foreach (var line in feedback)
                text.AppendLine(line);
            foreach (var line in Platform.TakeOutput())
                text.AppendLine(line);
            if (Platform.IsClosed)
                text.Append("(the app is closed)");
            else
                text.Append(screen);
            return text.ToString();
        }

        string Write(string text)
        {
            if (_output != null)
            {
                _output.WriteLine(text);
                _output.WriteLine();
                _output.Flush();
            }
            return text;
        }

        // ---- commands ------------------------------------------------------------------------

        /// <summary>Runs a touch command on the UI thread; a dialog on screen takes every touch.</summary>
        static void OnScreen(List<string> feedback, Action<Snapshot> action)
        {
            Platform.Invoke(() =>
            {
                var snapshot = Snapshot.Take(Application.Current);
                if (snapshot.Dialogs.Count > 0)
                {
                    var dialog = snapshot.Dialogs[snapshot.Dialogs.Count - 1];
                    feedback.Add("an alert is waiting: answer it first (" + string.Join(", ", dialog.Buttons.Select(b => "answer " + b)) + ")");
                    return;
                }
                action(snapshot);
            });
        }

        static bool SplitIndex(ref string text, out int index)
        {
            index = 0;
            var match = Regex.Match(text, @"^(.*\S)\s+#(\d+)$");
            if (!match.Success)
                return false;
            text = match.Groups[1].Value;
            index = int.Parse(match.Groups[2].Value) - 1;
            return true;
        }

        /// <summary>Targets named by the text: exact names first, else names that contain it.</summary>
        static List<Target> Find(IEnumerable<Target> targets, string text)
        {
            var list = targets.ToList();
            var found = list.Where(t => t.Matches(text, true)).ToList();
            if (found.Count == 0)
                found = list.Where(t => t.Matches(text, false)).ToList();
            // A touch lands on the control inside a row rather than on the row itself.
            var inRows = new HashSet<object>(found.Where(t => !t.IsRow && t.Row != null && t.Kind != "menu").Select(t => t.Row));
            return found.Where(t => !(t.IsRow && inRows.Contains(t.Row))).ToList();
        }

        static Target Choose(List<Target> found, string text, bool indexed, int index, string verb, List<string> feedback)
        {
            if (indexed)
            {
                if (index < 0 || index >= found.Count)
                {
                    feedback.Add("there are " + found.Count + " matches for '" + text + "'");
                    return null;
                }
                return found[index];
            }
            if (found.Count > 1)
                feedback.Add("(" + found.Count + " matches for '" + text + "': " + string.Join(", ", found.Select(t => t.Label))
                    + "; took the first, '" + verb + " " + text + " #2' takes the next)");
            return found[0];
        }

        /// <summary>
        /// The target among these that TEXT (or "TEXT #n") names, if it is enabled; otherwise null, with
        /// the reason in the feedback (noneFound starts the line when nothing matches).
        /// </summary>
        static Target EnabledTarget(IEnumerable<Target> targets, string text, string verb, string noneFound, List<string> feedback)
        {
            int index;
            var indexed = SplitIndex(ref text, out index);
            var found = Find(targets, text);
            if (found.Count == 0)
            {
                feedback.Add(noneFound + " '" + text + "'");
                return null;
            }
            var target = Choose(found, text, indexed, index, verb, feedback);
            if (target == null)
                return null;
            if (!target.Enabled)
            {
                feedback.Add(target.Label + " is disabled");
                return null;
            }
            return target;
        }

        static void Tap(Snapshot snapshot, string text, List<string> feedback)
        {
            var target = EnabledTarget(snapshot.Targets.Where(t => t.Tap != null), text, "tap", "nothing to tap called", feedback);
            if (target != null)
                target.Tap();
        }

        /// <summary>Splits "FIELD REST" where FIELD may be quoted or several words long: the longest start that names a target.</summary>
        static bool SplitName(string rest, List<Target> targets, out string name, out string value)
        {
            name = null;
            value = null;
            rest = rest ?? string.Empty;
            var quoted = Regex.Match(rest, "^\"([^\"]*)\"\\s*(.*)$");
            if (quoted.Success)
            {
                name = quoted.Groups[1].Value;
                value = quoted.Groups[2].Value;
                return true;
            }
            var words = Regex.Matches(rest, @"\S+").Cast<Match>().ToList();
            for (var k = words.Count; k >= 1; k--)
            {
                var candidate = rest.Substring(0, words[k - 1].Index + words[k - 1].Length);
                if (targets.Any(t => t.Matches(candidate, true)))
                {
                    name = candidate;
                    value = rest.Substring(candidate.Length).Trim();
                    return true;
                }
            }
            return false;
        }

        static string Unquote(string value)
        {
            value = value ?? string.Empty;
            if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                return value.Substring(1, value.Length - 2);
            return value;
        }

        static void Type(Snapshot snapshot, string rest, List<string> feedback)
        {
            var fields = snapshot.Targets.Where(t => t.Kind == "field").ToList();
            string name, value;
            if (!SplitName(rest, fields, out name, out value))
            {
                feedback.Add("no field to type into in '" + rest + "' (fields: " + string.Join(", ", fields.Select(f => f.Label)) + ")");
                return;
            }
            var target = fields.FirstOrDefault(f => f.Matches(name, true));
            if (target == null)
            {
                feedback.Add("no field '" + name + "' (fields: " + string.Join(", ", fields.Select(f => f.Label)) + ")");
                return;
            }
            if (!target.Enabled)
            {
                feedback.Add(target.Label + " is disabled");
                return;
            }
            target.Type(Unquote(value));
        }

        static void Pick(Snapshot snapshot, string rest, List<string> feedback)
        {
            var pickers = snapshot.Targets.Where(t => t.Kind == "picker").ToList();
            string name, value;
            Target target = null;
            if (SplitName(rest, pickers, out name, out value))
                target = pickers.FirstOrDefault(p => p.Matches(name, true));
            if (target == null)
            {
                feedback.Add("no picker in '" + rest + "' (pickers: " + string.Join(", ", pickers.Select(p => p.Label)) + ")");
                return;
            }
            if (!target.Enabled)
            {
                feedback.Add(target.Label + " is disabled");
                return;
            }
            value = Unquote(value);
            if (!target.Pick(value))
                feedback.Add("no item '" + value + "' in " + target.Label
                    + (target.Choices != null ? " (items: " + string.Join(", ", target.Choices) + ")" : ""));
        }

        static void Toggle(Snapshot snapshot, string text, List<string> feedback)
        {
            var target = EnabledTarget(snapshot.Targets.Where(t => t.Kind == "switch"), text, "toggle", "no switch called", feedback);
            if (target != null)
                target.Toggle();
        }

        static void Answer(string button, List<string> feedback)
        {
            var dialogs = Platform.PendingDialogs;
            if (dialogs.Count == 0)
            {
                feedback.Add("no alert is waiting");
                return;
            }
            var dialog = dialogs[dialogs.Count - 1];
            if (!dialog.Answer(button))
                feedback.Add("no button '" + button + "' (buttons: " + string.Join(", ", dialog.Buttons) + ")");
        }

        static void Menu(Snapshot snapshot, List<string> feedback)
        {
            var drawer = snapshot.Drawer;
            if (drawer == null)
            {
                feedback.Add("this page has no menu");
                return;
            }
            try
            {
                drawer.IsPresented = true;
            }
            catch (InvalidOperationException ex)
            {
                feedback.Add("the menu can't open: " + ex.Message);
            }
        }

        /// <summary>
        /// The phone's back key: it dismisses a dialog, closes an open drawer, or is offered to the
        /// top page (Page.SendBackButtonPressed: navigation pages pop); a modal page it leaves
        /// unhandled is closed.
        /// </summary>
        static void Back(List<string> feedback)
        {
            var dialogs = Platform.PendingDialogs;
            if (dialogs.Count > 0)
            {
                dialogs[dialogs.Count - 1].Dismiss();
                return;
            }
            var app = Application.Current;
            var snapshot = Snapshot.Take(app);
            if (snapshot.Drawer != null && snapshot.Drawer.IsPresented)
            {
                snapshot.Drawer.IsPresented = false;
                return;
            }
            var top = Platform.TopPage(app);
            if (top == null)
                return;
            if (top.SendBackButtonPressed())
                return;
            var modals = app.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                app.MainPage.Navigation.PopModalAsync();
                return;
            }
            if (!Platform.IsClosed)
                feedback.Add("(back at the first page: the phone would leave the app)");
        }

        /// <summary>A push notification arrives: the push service gets it on a background thread, as from the phone's messaging service.</summary>
        static void Push(string json, List<string> feedback)
        {
            var receiver = Platform.PushReceiver;
            if (receiver == null)
            {
                feedback.Add("no push service on this phone");
                return;
            }
            try
            {
                Task.Run(() => receiver(json)).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                feedback.Add("push not delivered: " + ex.Message);
            }
        }
    }
}
