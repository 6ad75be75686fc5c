/*
 * Abstracts the running device: its identity and hardware strings, its display, phone, media
 * picker, network, microphone and file services, and calls to launch a URI or close the app.
 */
using System.Threading.Tasks;
using System;
using Mobile.Core.Services;
using Mobile.Core.Services.IO;
using Mobile.Core.Services.Media;

namespace Mobile.Core
{

    public interface IDevice
    {

        string Id { get; }

        IDisplay Display { get; }

        IPhoneService PhoneService { get; }

        IMediaPicker MediaPicker { get; }

        INetwork Network { get; }

        IAudioStream Microphone { get; }

        IFileManager FileManager { get; }

        string Name { get; }
        string FirmwareVersion { get; }
        string HardwareVersion { get; }
        string Manufacturer { get; }

        Task<bool> LaunchUriAsync(Uri uri);
        void CloseApplication();
    }
}
