// Stand-in for the SQLite.Net-PCL package (namespace SQLite.Net), which no registry here serves.
// It hands on to sqlite-net-pcl: the connection is sqlite-net's own, under the old name.
namespace SQLite.Net
{
    public class SQLiteConnection : SQLite.SQLiteConnection
    {
        public SQLiteConnection(string databasePath) : base(databasePath)
        {
        }
    }
}
