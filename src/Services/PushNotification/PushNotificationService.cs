/*
 * Declares the push notification contract: methods to initialize and to register or unregister the
 * device and hub, plus NotificationRegistered and NotificationReceived events. The last message,
 * registered customer and device IDs and device details are settable properties. MessageActionType
 * tags an action as default or order.
 */
using System.Threading.Tasks;

namespace Mobile.Core.Services.PushNotification
{
    public interface IPushNotificationService
    {
        void Init();
        event NotificationRegisteredHandler NotificationRegistered;
        event NotificationReceivedHandler NotificationReceived;
        void Register();
        Task<bool> RegisterDevice(string deviceId);
        Task<bool> Unregister();
        Task<bool> RegisterHub();
        PushNotificationMessage LastMessage { get; set; }
        string RegisteredCustomerId { get; set; }
        string RegisteredDeviceId { get; set; }
        DeviceModel DeviceDetails { get; set; }
        void Notify();
    }

    public enum MessageActionType
    {
        defaultAction = 0,
        orderAction = 1
    }
}
