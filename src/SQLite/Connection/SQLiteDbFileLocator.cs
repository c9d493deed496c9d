/*
 * Defaults the database file name to db.db3 and passes a null directory path to the base locator.
 */
using PribeRix.DataAccess.FileLocator;

namespace PribeRix.DataAccess.SQLite.Connection
{
    public class SQLiteDbFileLocator : DbFileLocator
    {
        public SQLiteDbFileLocator(string dbFileName = "db.db3", string path = null) : base(dbFileName, path)
        {
        }   
    }
}
