namespace Mobile.Core.Services.IO
{
    /// <summary>
    /// The device's network state.
    /// </summary>
    public interface INetwork
    {
        bool IsConnected { get; }
        bool IsWifi { get; }
    }
}
