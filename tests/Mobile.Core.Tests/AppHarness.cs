extern alias backoffice;
using System;
using System.IO;
using System.Linq;
using BackOfficeServer = backoffice::BackOffice.BackOfficeServer;
using DataStore = backoffice::BackOffice.Data.DataStore;
using Program = Mobile.Stubs.Phone.Program;
using Mobile.Core;
using Mobile.Stubs.Phone;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mobile.Core.Tests
{
    /// <summary>
    /// One test's phone: a fresh back-office stand-in (its own seed state), the phone stand-in
    /// started once for the process, the app's local store emptied, and a new App on the text
    /// screen, as the host starts it.
    /// </summary>
    public sealed class AppHarness : IDisposable
    {
        public const string ApiPassword = "StandInApiPassword";
        private static bool _phoneStarted;

        public BackOfficeServer BackOffice { get; }
        public Screen Screen { get; }

        private AppHarness(BackOfficeServer backOffice)
        {
            BackOffice = backOffice;
            var settings = new PhoneSettings
            {
                ApiUrl = backOffice.BaseAddress,
                ApiCertificate = backOffice.CertificatePath,
                ApiPassword = ApiPassword,
                SilentLoginKey = "k3y-for-t3sts-16",
                DataFolder = Path.Combine(Path.GetTempPath(), "mobile-core-tests-" + Environment.ProcessId)
            };
            if (!_phoneStarted)
            {
                Program.Start(settings);
                _phoneStarted = true;
            }
            Program.ApplyBackOffice(settings);
            Program.ApplyConfiguration(settings);
            ResetPhoneState();
            Screen = new Screen();
        }

        /// <summary>The back office and the phone, without the app's screen.</summary>
        public static AppHarness StartBackOffice()
        {
            return new AppHarness(BackOfficeServer.StartAsync().GetAwaiter().GetResult());
        }

        /// <summary>The back office, the phone and the app on its first page.</summary>
        public static AppHarness Start()
        {
            var harness = StartBackOffice();
            Program.CreateApp();
            harness.Screen.Settle();
            return harness;
        }

        /// <summary>Starts the app and signs in through the sign-in page, answering the privacy question.</summary>
        public static AppHarness SignedIn(string username = "anna", string password = "Sunrise-2024", bool subscribed = false)
        {
            var harness = Start();
            if (subscribed)
                harness.BackOffice.GrantSubscription(CustomerIdOf(username), 6);
            harness.Run("type Username " + username);
            harness.Run("type Password " + password);
            var screen = harness.Run("tap SIGN IN");
            if (screen.Contains("-- alert: Privacy --"))
                harness.Run("answer Allow");
            harness.Screen.WaitFor("Dashboard");
            return harness;
        }

        /// <summary>
        /// Starts a second App on the same phone with its local store kept, as when the app is
        /// opened again; answers the name of the first page it shows.
        /// </summary>
        public string Restart()
        {
            ResetPhoneState(keepStore: true);
            Program.CreateApp();
            var first = Platform.Invoke(() => Application.Current.MainPage.GetType().Name);
            Screen.Settle();
            return first;
        }

        public string Run(string command)
        {
            return Screen.Run(command);
        }

        /// <summary>Opens the drawer and taps a menu entry.</summary>
        public string Menu(string entry)
        {
            Run("menu");
            return Run("tap " + entry);
        }

        /// <summary>Copies of the back office's stored rows of a set that match, read under the store's lock.</summary>
        public JObject[] StoredRows(string set, Func<JObject, bool> match)
        {
            lock (BackOffice.Store.Sync)
                return BackOffice.Store.Rows(set).Where(match).Select(r => (JObject)r.DeepClone()).ToArray();
        }

        /// <summary>A copy of what read finds in the back office's store (null: nothing), read under the store's lock.</summary>
        public JToken Stored(Func<DataStore, JToken> read)
        {
            lock (BackOffice.Store.Sync) return read(BackOffice.Store)?.DeepClone();
        }

        private static int CustomerIdOf(string username)
        {
            switch (username)
            {
                case "anna": return 1;
                case "david": return 12;
                default: throw new ArgumentException("No seed customer ID known for " + username);
            }
        }

        private static void ResetPhoneState(bool keepStore = false)
        {
            Platform.Invoke(() =>
            {
                App.Identity = null;
                App.Navigation = null;
                App.MasterPage = null;
                App.QueuedPushIntentMessage = null;
            });
            if (!keepStore)
                File.Delete(Program.Services.Sqlite.DatabasePath);
            Platform.Reset();
        }

        public void Dispose()
        {
            BackOffice.Dispose();
        }
    }
}
