namespace Mobile.Core.Services.IO
{
    /// <summary>
    /// The device's screen, in pixels, with the scale from device-independent units to pixels.
    /// </summary>
    public interface IDisplay
    {
        int Width { get; }
        int Height { get; }
        double Scale { get; }
    }
}
