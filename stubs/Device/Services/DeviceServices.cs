// Stands in for the platform project's service registrations: the device services the app asks
// DependencyService for (ISqliteService, IContactService, IPushNotificationService) and App.Device.
using Mobile.Core;
using Mobile.Core.Services;
using Mobile.Core.Services.Contacts;
using Mobile.Core.Services.PushNotification;
using Xamarin.Forms;

namespace Mobile.Stubs.Phone
{
    public sealed class DeviceServices
    {
        public StandInDevice Device { get; private set; }
        public PhoneService PhoneService { get; private set; }
        public MediaPicker MediaPicker { get; private set; }
        public SqliteService Sqlite { get; private set; }
        public ContactService Contacts { get; private set; }
        public PushNotificationService Push { get; private set; }

        /// <summary>Makes the services from the settings and registers them; runs on the UI thread.</summary>
        public static DeviceServices Register(PhoneSettings settings)
        {
            var services = new DeviceServices();
            services.PhoneService = new PhoneService();
            services.MediaPicker = new MediaPicker(settings.PhotoPath);
            services.Device = new StandInDevice(settings.ResolvedDataFolder, services.PhoneService, services.MediaPicker);
            services.Sqlite = new SqliteService(settings.ResolvedDatabasePath);
            services.Contacts = new ContactService(settings.ResolvedContactsPath);
            services.Push = new PushNotificationService();

            Platform.Invoke(() =>
            {
                DependencyService.RegisterSingleton<ISqliteService>(services.Sqlite);
                DependencyService.RegisterSingleton<IContactService>(services.Contacts);
                DependencyService.RegisterSingleton<IPushNotificationService>(services.Push);
                App.Device = services.Device;
            });
            Platform.PushReceiver = services.Push.Receive;
            services.Push.Init();
            return services;
        }
    }
}
