/*
 * Fixes the generic SQLite accessor's id type to long, so entities keyed by whole-number ids can
 * be read and written together with their children without naming a key type.
 */
using PribeRix.Core.Entities;
using PribeRix.Core.Log;
using PribeRix.DataAccess.Accessor;
using PribeRix.DataAccess.DataAccessor;
using PribeRix.DataAccess.FileLocator;
using PribeRix.DataAccess.SQLite.Connection;
using SQLite;
using SQLiteNetExtensions.Extensions;
using SQLiteNetExtensionsAsync.Extensions;

namespace PribeRix.DataAccess.SQLite
{
    public class SynotroSimpleDataAccessorWithChildrenSQLite<TEntity> : SynotroSimpleDataAccessorWithChildrenSQLite<TEntity, long>, ISynotroSimpleDataAccessorIncludingChildren<TEntity>
        where TEntity : class, ISynotroEntity, new()
    {
        /// <summary>
        /// Only the logger is required; the file locator and cipher key setter default to null and
        /// are passed to the base unchanged.
        /// </summary>
        public SynotroSimpleDataAccessorWithChildrenSQLite(
            ISynotroLogger logger,
            IDbFileLocator sqLiteDbFileLocator = null,
            ISQLiteCipherKeySetter sqLiteCipherKeySetter = null)
                : base(logger, sqLiteDbFileLocator, sqLiteCipherKeySetter)
        {
        }
    }
}
