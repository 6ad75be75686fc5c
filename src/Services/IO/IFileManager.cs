using System.IO;

namespace Mobile.Core.Services.IO
{
    /// <summary>
    /// The app's private file area on the device. Paths are relative to that area.
    /// </summary>
    public interface IFileManager
    {
        bool FileExists(string path);
        Stream OpenFile(string path, FileMode mode, FileAccess access);
        void DeleteFile(string path);
    }
}
