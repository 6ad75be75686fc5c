using System;
using System.Threading.Tasks;

namespace Mobile.Core.Services.Media
{
    /// <summary>
    /// A PCM audio source such as the microphone. OnBroadcast hands on each buffer read while
    /// the stream is active.
    /// </summary>
    public interface IAudioStream
    {
        event EventHandler<byte[]> OnBroadcast;
        int SampleRate { get; }
        int ChannelCount { get; }
        int BitsPerSample { get; }
        bool Active { get; }
        Task<bool> Start(int sampleRate);
        Task Stop();
    }
}
