using System.Threading.Tasks;
using Mobile.Core.Repositories;
using Mobile.Core.Views;
using Xamarin.Forms;

namespace Mobile.Core.Services.PushNotification
{
    /// <summary>
    /// The shared part of the platform push services: the registration state, storing received
    /// messages in the inbox, and opening the page a message points to.
    /// </summary>
    public abstract class PushNotificationServiceBase : IPushNotificationService
    {
        public event NotificationRegisteredHandler NotificationRegistered;
        public event NotificationReceivedHandler NotificationReceived;

        public PushNotificationMessage LastMessage { get; set; }
        public string RegisteredCustomerId { get; set; }
        public string RegisteredDeviceId { get; set; }
        public DeviceModel DeviceDetails { get; set; }

        public abstract void Init();
        public abstract void Register();
        public abstract Task<bool> RegisterDevice(string deviceId);
        public abstract Task<bool> Unregister();
        public abstract Task<bool> RegisterHub();
        public abstract void Notify();

        /// <summary>
        /// The platform calls this once the device has a registration ID.
        /// </summary>
        protected virtual void OnRegistered(string deviceId)
        {
            RegisteredDeviceId = deviceId;
            if (App.Identity != null)
                RegisteredCustomerId = App.Identity.CustomerID.ToString();
            NotificationRegistered?.Invoke(this, deviceId);
        }

        /// <summary>
        /// The platform calls this for each arriving message: it is stored in the inbox (which
        /// sets its title and date), becomes LastMessage and is announced.
        /// </summary>
        protected virtual void OnReceived(PushNotificationMessage message)
        {
            using (var repo = new PushNotificationRepository(DependencyService.Get<ISqliteService>()))
            {
                repo.Put(message);
            }
            LastMessage = message;
            NotificationReceived?.Invoke(this, message);
        }

        /// <summary>
        /// Opens the page a message points to: the order for an orderAction, the inbox otherwise.
        /// Before sign-in the message is queued in App.QueuedPushIntentMessage; LoginView routes
        /// it once the user is in.
        /// </summary>
        public static void RouteNotification(PushNotificationMessage message)
        {
            if (message == null)
                return;

            var navigation = (Application.Current?.MainPage as MasterDetailPage)?.Detail?.Navigation ?? App.Navigation;
            if (App.Identity == null || navigation == null)
            {
                App.QueuedPushIntentMessage = message;
                return;
            }

            Device.BeginInvokeOnMainThread(async () =>
            {
                Page page;
                switch (message.MessageActionType)
                {
                    case MessageActionType.orderAction:
                        page = new OrderDetailView(message.ActionID);
                        break;
                    default:
                        page = new PushNotificationListView();
                        break;
                }
                await navigation.PushAsync(page);
            });
        }
    }
}
