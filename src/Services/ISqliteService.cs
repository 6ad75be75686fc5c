using SQLite.Net;

namespace Mobile.Core.Services
{
    /// <summary>
    /// Opens the app's SQLite database on the device. Each call returns a new connection that the
    /// caller closes.
    /// </summary>
    public interface ISqliteService
    {
        SQLiteConnection GetConnection();
    }
}
