/*
 * Contract for handing out the async connection that data access runs through.
 */
using SQLite;

namespace PribeRix.DataAccess.SQLite.Connection
{
    public interface ISynotroSQLiteCon
    {
        SQLiteAsyncConnection GetAsyncConnection();
    }
}
