// The host: what the platform project's start-up does on a phone. It starts the platform stand-in,
// applies the settings, registers the device services, creates the App and runs the text screen on
// standard input. Tests call Start and CreateApp, then drive a Screen themselves.
using System;
using Mobile.Core;
using Mobile.Core.Services.Solnenia;
using Xamarin.Forms;

namespace Mobile.Stubs.Phone
{
    public static class Program
    {
        /// <summary>The device services registered by Start.</summary>
        public static DeviceServices Services { get; private set; }

        public static int Main(string[] args)
        {
            try
            {
                Start(PhoneSettings.FromEnvironment());
                CreateApp();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("The phone could not start the app: " + ex.GetBaseException().Message);
                Console.Error.WriteLine(ex);
                return 1;
            }
            new Screen(Console.Out).RunLoop(Console.In, echo: Console.IsInputRedirected);
            return 0;
        }

        /// <summary>
        /// Starts the platform, applies the settings and registers the device services. The back
        /// office's address is set before anything touches App, whose static services take it
        /// when they are made.
        /// </summary>
        public static void Start(PhoneSettings settings)
        {
            settings = settings ?? new PhoneSettings();
            if (settings.DataFolder != null)
                Platform.AppDataFolder = settings.DataFolder;
            Platform.Start(typeof(App).Assembly, typeof(Program).Assembly);
            ApplyBackOffice(settings);
            Services = DeviceServices.Register(settings);
            ApplyConfiguration(settings);
        }

        /// <summary>The back office's address, and its certificate in this phone's trust store.</summary>
        public static void ApplyBackOffice(PhoneSettings settings)
        {
            if (settings.ApiUrl != null)
                SolneniaApi.BaseUrl = settings.ApiUrl.TrimEnd('/');
            CertificateTrust.Install(settings.ApiCertificate);
        }

        /// <summary>The demo configuration's placeholder values that a deployment replaces: the silent-login key and the API credentials.</summary>
        public static void ApplyConfiguration(PhoneSettings settings)
        {
            var configuration = App.SolneniaApiConfiguration;
            if (settings.SilentLoginKey != null)
            {
                if (settings.SilentLoginKey.Length != 16)
                    throw new ArgumentException("SOLNENIA_SILENT_LOGIN_KEY must be 16 characters.");
                configuration.MobileSilentLoginToken = settings.SilentLoginKey;
            }
            if (settings.ApiLogin != null)
                configuration.ApiCredentials.LoginName = settings.ApiLogin;
            if (settings.ApiPassword != null)
                configuration.ApiCredentials.Password = settings.ApiPassword;
            if (settings.ApiCompany != null)
                configuration.ApiCredentials.Company = settings.ApiCompany;
        }

        /// <summary>Creates the App on the UI thread and starts it, as the platform's LoadApplication does.</summary>
        public static App CreateApp()
        {
            Platform.Reset();
            return Platform.Invoke(() =>
            {
                var app = new App();
                app.SendStart();
                return app;
            });
        }
    }
}
