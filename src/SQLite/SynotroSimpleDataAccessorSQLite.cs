/*
 * Fixes the id type to long, so callers name only the entity type; the logger, file locator and
 * key setter pass unchanged to the two-parameter base accessor.
 */
using PribeRix.Core.Entities;
using PribeRix.Core.Log;
using PribeRix.DataAccess.DataAccessor;
using PribeRix.DataAccess.FileLocator;
using PribeRix.DataAccess.SQLite.Connection;

namespace PribeRix.DataAccess.SQLite
{
    public class SynotroSimpleDataAccessorSQLite<TEntity> : SynotroSimpleDataAccessorSQLite<TEntity, long> where TEntity : class, ISynotroEntity, new()
    {
        public SynotroSimpleDataAccessorSQLite(ISynotroLogger logger, IDbFileLocator sqLiteDbFileLocator = null, ISQLiteCipherKeySetter sqLiteCipherKeySetter = null) : base(logger, sqLiteDbFileLocator, sqLiteCipherKeySetter)
        {
        }
    }
}
