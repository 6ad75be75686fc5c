// Stands in for the platform's push service (Firebase/APNs and the notification hub): a `push JSON`
// command on the screen is a message arriving; it goes to the inbox (OnReceived), is announced to
// the app and shown in the tray, where tapping it opens what it points to.
using System;
using System.Threading.Tasks;
using Mobile.Core;
using Mobile.Core.Services.PushNotification;
using Newtonsoft.Json;

namespace Mobile.Stubs.Phone
{
    public sealed class PushNotificationService : PushNotificationServiceBase
    {
        bool _initialized;

        /// <summary>Whether the hub has this device (RegisterHub); arriving messages are shown either way.</summary>
        public bool HubRegistered { get; private set; }

        public override void Init()
        {
            _initialized = true;
        }

        /// <summary>The push system gives this phone a registration ID at once: one made from the device's ID.</summary>
        public override void Register()
        {
            if (!_initialized)
                Init();
            var deviceId = App.Device != null ? App.Device.Id : Guid.NewGuid().ToString("N");
            OnRegistered("standin-" + deviceId);
        }

        public override Task<bool> RegisterDevice(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return Task.FromResult(false);
            RegisteredDeviceId = deviceId;
            if (App.Device != null)
                DeviceDetails = new DeviceModel(App.Device);
            if (App.Identity != null)
                RegisteredCustomerId = App.Identity.CustomerID.ToString();
            return Task.FromResult(true);
        }

        public override Task<bool> Unregister()
        {
            var wasRegistered = RegisteredDeviceId != null || HubRegistered;
            RegisteredDeviceId = null;
            RegisteredCustomerId = null;
            HubRegistered = false;
            return Task.FromResult(wasRegistered);
        }

        /// <summary>The hub takes the registration once the device has one.</summary>
        public override Task<bool> RegisterHub()
        {
            HubRegistered = RegisteredDeviceId != null;
            if (HubRegistered)
                Platform.Print("[push] registered " + RegisteredDeviceId + (RegisteredCustomerId != null ? " for customer " + RegisteredCustomerId : ""));
            return Task.FromResult(HubRegistered);
        }

        /// <summary>Shows the last message in the phone's tray; tapping it routes it.</summary>
        public override void Notify()
        {
            var message = LastMessage;
            if (message == null)
                return;
            Platform.Notify(message.Title, message.Message, () => RouteNotification(message));
        }

        /// <summary>A message arrives as JSON with the PushNotificationMessage fields, e.g. {"Message":"Your order shipped","MessageActionType":1,"ActionID":42}.</summary>
        public void Receive(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
                throw new ArgumentException("The push message is empty.", nameof(json));
            var message = JsonConvert.DeserializeObject<PushNotificationMessage>(json);
            if (message == null)
                throw new ArgumentException("The push message is not a JSON object.", nameof(json));
            OnReceived(message);
            Platform.Print("[push] " + message.Title + ": " + message.Message);
            Notify();
        }
    }
}
