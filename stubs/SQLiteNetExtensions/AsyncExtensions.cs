/*
 * Stand-in for the SQLiteNetExtensions.Async package, which the registry does not serve: runs the
 * operations of SQLiteNetExtensions.Extensions on the async connection's own connection, under its lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using SQLiteNetExtensions.Extensions;

namespace SQLiteNetExtensionsAsync.Extensions
{
    public static class ReadOperations
    {
        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, object pk, bool recursive = false) where T : new()
        {
            return Locked(conn, x => x.GetWithChildren<T>(pk, recursive));
        }

        public static Task<T> GetWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter, bool recursive = false) where T : new()
        {
            return Locked(conn, x => x.GetWithChildren(filter, recursive));
        }

        public static Task<List<T>> GetAllWithChildrenAsync<T>(this SQLiteAsyncConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            return Locked(conn, x => x.GetAllWithChildren(filter, recursive));
        }

        internal static Task<T> Locked<T>(SQLiteAsyncConnection conn, Func<SQLiteConnection, T> operation)
        {
            return Task.Run(() =>
            {
                var connection = conn.GetConnection();
                using (connection.Lock())
                {
                    return operation(connection);
                }
            });
        }
    }

    public static class WriteOperations
    {
        public static Task InsertWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return Locked(conn, x => x.InsertWithChildren(element, recursive));
        }

        public static Task InsertOrReplaceWithChildrenAsync(this SQLiteAsyncConnection conn, object element, bool recursive = false)
        {
            return Locked(conn, x => x.InsertOrReplaceWithChildren(element, recursive));
        }

        public static Task InsertAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false)
        {
            return Locked(conn, x => x.InsertAllWithChildren(elements, recursive));
        }

        public static Task InsertOrReplaceAllWithChildrenAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false)
        {
            return Locked(conn, x => x.InsertOrReplaceAllWithChildren(elements, recursive));
        }

        public static Task UpdateWithChildrenAsync(this SQLiteAsyncConnection conn, object element)
        {
            return Locked(conn, x => x.UpdateWithChildren(element));
        }

        public static Task DeleteAsync(this SQLiteAsyncConnection conn, object element, bool recursive)
        {
            return Locked(conn, x => x.Delete(element, recursive));
        }

        public static Task DeleteAllAsync(this SQLiteAsyncConnection conn, IEnumerable elements, bool recursive = false)
        {
            return Locked(conn, x => x.DeleteAll(elements, recursive));
        }

        private static Task Locked(SQLiteAsyncConnection conn, Action<SQLiteConnection> operation)
        {
            return ReadOperations.Locked<object>(conn, x =>
            {
                operation(x);
                return null;
            });
        }
    }
}
