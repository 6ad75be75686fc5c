// Stands in for the phone itself (the platform's IDevice) and its parts: the display, the network
// state, the microphone and the app's private file area.
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Mobile.Core;
using Mobile.Core.Services;
using Mobile.Core.Services.IO;
using Mobile.Core.Services.Media;

namespace Mobile.Stubs.Phone
{
    public sealed class StandInDevice : IDevice
    {
        public StandInDevice(string dataFolder, IPhoneService phoneService, IMediaPicker mediaPicker)
        {
            Directory.CreateDirectory(dataFolder);
            Id = ReadOrCreateId(Path.Combine(dataFolder, "device-id"));
            PhoneService = phoneService;
            MediaPicker = mediaPicker;
            Display = new StandInDisplay();
            Network = new StandInNetwork();
            Microphone = new SilentMicrophone();
            FileManager = new FolderFileManager(Path.Combine(dataFolder, "files"));
        }

        /// <summary>Made once for this phone and kept in its data folder, as a phone's ID stays the same.</summary>
        static string ReadOrCreateId(string file)
        {
            if (File.Exists(file))
            {
                var kept = File.ReadAllText(file).Trim();
                if (kept.Length > 0)
                    return kept;
            }
            var id = Guid.NewGuid().ToString("N");
            File.WriteAllText(file, id);
            return id;
        }

        public string Id { get; }
        public IDisplay Display { get; }
        public IPhoneService PhoneService { get; }
        public IMediaPicker MediaPicker { get; }
        public INetwork Network { get; }
        public IAudioStream Microphone { get; }
        public IFileManager FileManager { get; }

        public string Name { get { return "Stand-in phone"; } }
        public string FirmwareVersion { get { return RuntimeInformation.OSDescription; } }
        public string HardwareVersion { get { return RuntimeInformation.OSArchitecture.ToString(); } }
        public string Manufacturer { get { return "Solnenia stand-in"; } }

        /// <summary>The phone would open the address in its browser or the app that handles it; this one prints it.</summary>
        public Task<bool> LaunchUriAsync(Uri uri)
        {
            if (uri == null)
                return Task.FromResult(false);
            Platform.OpenUri(uri);
            return Task.FromResult(true);
        }

        /// <summary>The app closes: the screen loop ends.</summary>
        public void CloseApplication()
        {
            Platform.Close();
        }
    }

    /// <summary>The screen in pixels: the same 1080 by 1920 at a scale of 3 that Forms is told.</summary>
    public sealed class StandInDisplay : IDisplay
    {
        public int Width { get { return (int)Xamarin.Forms.Device.Info.PixelScreenSize.Width; } }
        public int Height { get { return (int)Xamarin.Forms.Device.Info.PixelScreenSize.Height; } }
        public double Scale { get { return Xamarin.Forms.Device.Info.ScalingFactor; } }
    }

    /// <summary>This machine's network state; a wired network counts as Wi-Fi (not metered).</summary>
    public sealed class StandInNetwork : INetwork
    {
        public bool IsConnected
        {
            get { return NetworkInterface.GetIsNetworkAvailable(); }
        }

        public bool IsWifi
        {
            get
            {
                return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                    n.OperationalStatus == OperationalStatus.Up
                    && (n.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 || n.NetworkInterfaceType == NetworkInterfaceType.Ethernet));
            }
        }
    }

    /// <summary>A microphone in a quiet room: while active it hands on 16-bit mono silence every 100 ms.</summary>
    public sealed class SilentMicrophone : IAudioStream
    {
        Timer _timer;

        public event EventHandler<byte[]> OnBroadcast;

        public int SampleRate { get; private set; } = 16000;
        public int ChannelCount { get { return 1; } }
        public int BitsPerSample { get { return 16; } }
        public bool Active { get { return _timer != null; } }

        public Task<bool> Start(int sampleRate)
        {
            if (sampleRate <= 0)
                return Task.FromResult(false);
            Stop();
            SampleRate = sampleRate;
            var bytes = sampleRate / 10 * (BitsPerSample / 8) * ChannelCount;
            _timer = new Timer(_ => OnBroadcast?.Invoke(this, new byte[bytes]), null, 100, 100);
            return Task.FromResult(true);
        }

        public Task Stop()
        {
            _timer?.Dispose();
            _timer = null;
            return Task.CompletedTask;
        }
    }

    /// <summary>The app's private file area: a folder of the phone's data; paths can't leave it.</summary>
    public sealed class FolderFileManager : IFileManager
    {
        readonly string _root;

        public FolderFileManager(string root)
        {
            _root = Path.GetFullPath(root);
            Directory.CreateDirectory(_root);
        }

        string Full(string path)
        {
            var full = Path.GetFullPath(Path.Combine(_root, path ?? string.Empty));
            if (!full.StartsWith(_root + Path.DirectorySeparatorChar, StringComparison.Ordinal))
                throw new UnauthorizedAccessException("'" + path + "' is outside the app's files.");
            return full;
        }

        public bool FileExists(string path)
        {
            return File.Exists(Full(path));
        }

        public Stream OpenFile(string path, FileMode mode, FileAccess access)
        {
            var full = Full(path);
            if (access != FileAccess.Read)
                Directory.CreateDirectory(Path.GetDirectoryName(full));
            return new FileStream(full, mode, access);
        }

        public void DeleteFile(string path)
        {
            var full = Full(path);
            if (File.Exists(full))
                File.Delete(full);
        }
    }
}
