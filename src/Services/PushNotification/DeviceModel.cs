/*
 * Holds the details of the device a push registration belongs to, copied from an IDevice.
 */
namespace Mobile.Core.Services.PushNotification
{
    /// <summary>
    /// The device a push registration belongs to.
    /// </summary>
    public class DeviceModel
    {
        /// <summary>
        /// The empty constructor leaves every field null.
        /// </summary>
        public DeviceModel()
        {
        }

        /// <summary>
        /// device must not be null, since its members are read at once.
        /// </summary>
        public DeviceModel(IDevice device)
        {
            DeviceId = device.Id;
            Name = device.Name;
            Manufacturer = device.Manufacturer;
            HardwareVersion = device.HardwareVersion;
            FirmwareVersion = device.FirmwareVersion;
            // The platform comes from Xamarin.Forms, not from the IDevice.
            Platform = Xamarin.Forms.Device.RuntimePlatform;
        }

        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string Manufacturer { get; set; }
        public string HardwareVersion { get; set; }
        public string FirmwareVersion { get; set; }
        public string Platform { get; set; }
    }
}
