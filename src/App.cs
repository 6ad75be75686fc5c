using Mobile.Core.Caching;
using Mobile.Core.Controls;
using Mobile.Core.Data;
using Mobile.Core.Models;
using Mobile.Core.Services;
using Mobile.Core.Services.PushNotification;
using Mobile.Core.Settings;
using Mobile.Core.Styles.Colors;
using Mobile.Core.Styles.Fonts;
using Mobile.Core.Styles.Layouts;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core
{
    /// <summary>
    /// The application: the services every page reads, and the first page. The host (the platform
    /// project) sets Device and may replace SolneniaApiConfiguration before it creates the App.
    /// </summary>
    public class App : Application
    {
        public static ISolneniaApiConfiguration SolneniaApiConfiguration { get; set; } = new ExigoDemoApiConfiguration();
        public static IDevice Device { get; set; }
        public static SqliteHelper Sqlite { get; set; } = new SqliteHelper();
        public static IDataCache Cache { get; set; } = new DataCacheService(new SqliteCacheProvider());
        public static IDataService DataService { get; set; } = new TeltaLorService();
        public static Logger Logger { get; set; } = new Logger();
        public static Identity Identity { get; set; }
        public static INavigation Navigation { get; set; }
        public static MasterDetailPage MasterPage { get; set; }
        public static IColorConfigurationCollection Colors { get; } = new MaterialColors();
        public static IFontConfigurationCollection Fonts { get; } = new MaterialFonts();
        public static ILayoutConfiguration Layouts { get; } = new MaterialLayouts();
        public static ControlFactory Controls { get; } = new ControlFactory();
        public static BuildInfo Build { get; } = new BuildInfo();
        public static PushNotificationMessage QueuedPushIntentMessage { get; set; }

        public App()
        {
            // The identity of a member who entered the app is kept for the next run, where it is
            // checked again before the app opens.
            MessagingCenter.Subscribe<Identity>(this, "Authenticated", identity => Sqlite.SaveIdentity(identity));
            Identity = Sqlite.GetIdentity();
            MainPage = Identity != null ? new ReauthenticateView() : new LoginView();
        }
    }

    public class BuildInfo
    {
        public string VersionName
        {
            get { return typeof(App).Assembly.GetName().Version.ToString(); }
        }
    }
}
