// Stands in for the phone's SQLite service (the platform's ISqliteService): a real SQLite file on
// this machine, at the SOLNENIA_DB setting or solnenia.db3 in the phone's data folder.
using System.IO;
using Mobile.Core.Services;
using SQLite.Net;

namespace Mobile.Stubs.Phone
{
    public sealed class SqliteService : ISqliteService
    {
        public SqliteService(string path)
        {
            DatabasePath = Path.GetFullPath(path);
            var folder = Path.GetDirectoryName(DatabasePath);
            if (!string.IsNullOrEmpty(folder))
                Directory.CreateDirectory(folder);
        }

        public string DatabasePath { get; }

        /// <summary>A new connection on each call; the caller closes it.</summary>
        public SQLiteConnection GetConnection()
        {
            return new SQLiteConnection(DatabasePath);
        }
    }
}
