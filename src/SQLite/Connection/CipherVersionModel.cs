/*
 * Table mapping with one string column, Value, used as the primary key.
 */
using SQLite;

namespace PribeRix.DataAccess.SQLite.Connection
{
    public class CipherVersionModel
    {
        [PrimaryKey] public string Value { get; set; }
    }
}
