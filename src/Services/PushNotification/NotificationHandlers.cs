namespace Mobile.Core.Services.PushNotification
{
    /// <summary>
    /// Raised when the push service has registered this device; deviceId is the registration ID.
    /// </summary>
    public delegate void NotificationRegisteredHandler(object sender, string deviceId);

    /// <summary>
    /// Raised when a push notification arrives, after it is stored in the inbox.
    /// </summary>
    public delegate void NotificationReceivedHandler(object sender, PushNotificationMessage message);
}
