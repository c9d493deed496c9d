/*
 * Stores and queries one entity type in a single SQLite table through a sqlite-net async
 * connection, and exposes explicit transactions and savepoints on that same connection. The
 * constructor picks a database file locator and an optional cipher key setter, then Init opens the
 * connection and makes sure the table exists before any other method runs. The read and
 * delete-by-filter methods first try to turn the LINQ filter into SQL, and if that throws they
 * load the whole table and filter it in memory. Batch writes join a transaction already open on
 * the connection, or otherwise run the batch in a transaction of their own. Failures are logged
 * and returned as false or null, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeRix.Core;
using PribeRix.Core.Entities;
using PribeRix.Core.Log;
using PribeRix.DataAccess.DataAccessor;
using PribeRix.DataAccess.FileLocator;
using PribeRix.DataAccess.SQLite.Connection;

namespace PribeRix.DataAccess.SQLite
{
    public class SynotroSimpleDataAccessorSQLite<TEntity, TEntityIdType>
        : SynotroTransactionalSimpleDataAccessorBase<TEntity, TEntityIdType>
        where TEntity : class, ISynotroEntity<TEntityIdType>, new()
    {
        /// <summary>
        /// Set once by Init and shared by every method; the transaction methods reach the same
        /// underlying connection through GetConnection, so their state is visible to the batch
        /// methods.
        /// </summary>
        protected global::SQLite.SQLiteAsyncConnection _dbAsyncConnection;

        /// <summary>
        /// Without a locator, the database defaults to a file named "db.db3" via
        /// SQLiteDbFileLocator; the cipher key setter may stay null and is then looked up in Init.
        /// </summary>
        public SynotroSimpleDataAccessorSQLite(ISynotroLogger logger, IDbFileLocator sqLiteDbFileLocator = null, ISQLiteCipherKeySetter sqLiteCipherKeySetter = null) : base(logger)
        {
            if (sqLiteDbFileLocator != null)
            {
                Init(sqLiteDbFileLocator, sqLiteCipherKeySetter);
            }
            else
            {
                Init(new SQLiteDbFileLocator("db.db3", null), sqLiteCipherKeySetter);
            }
        }

        protected void Init(IDbFileLocator dbFileLocator, ISQLiteCipherKeySetter sqLiteCipherKeySetter)
        {
            if (sqLiteCipherKeySetter == null)
                sqLiteCipherKeySetter = Synotro.IoC?.CanResolve<ISQLiteCipherKeySetter>() ?? false ? Synotro.IoC.Resolve<ISQLiteCipherKeySetter>() : null;

            var sqliteHelper = new SynotroSQLiteConnection(dbFileLocator, sqLiteCipherKeySetter);
            _dbAsyncConnection = sqliteHelper.GetAsyncConnection();
            
            // Blocks the constructor until the table exists, so later calls never hit a missing
            // table; any failure here surfaces from the constructor instead of being logged.
            _dbAsyncConnection.CreateTableAsync<TEntity>().Wait();
        }

        /// <summary>
        /// With recreate true only the rows are removed and the table stays; with false the table
        /// itself is dropped.
        /// </summary>
        public override async Task<bool> DropAsync(bool recreate = false)
        {
            try
            {
                int resultInt = 0;
                if (recreate)
                {
                    // The table name comes from the CLR type name of TEntity.
                    resultInt = await _dbAsyncConnection.ExecuteAsync($"DELETE FROM {typeof(TEntity).Name}");
                }
                else
                {
                    resultInt = await _dbAsyncConnection.DropTableAsync<TEntity>();
                }

                // Zero rows deleted, such as on an already empty table, still counts as success.
                return resultInt >= 0;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DropAsync Error: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// A null filter returns the whole table; the result is null when an unexpected error is
        /// caught, and an empty list otherwise when nothing matches.
        /// </summary>
        public override async Task<IEnumerable<TEntity>> GetItemsAsync(Expression<Func<TEntity, bool>> filter = null)
        {
            List<TEntity> result = null;
            try
            {
                //API call to a SQLite Engine
                if (filter == null)
                    result = await _dbAsyncConnection.Table<TEntity>().ToListAsync();
                else
                {
                    try
                    {
                        //Query the SQLite Engine Directly using the filter
                        result = await _dbAsyncConnection.Table<TEntity>().Where(filter).ToListAsync();
                    }
                    catch (Exception e)
                    {
                        //Query in Memory after SQLite Select
                        _logger.Warning($"Could use the filter directly with SQLiteEngine : {filter}" + e);

                        // Runs only when the expression could not be turned into SQL: every row is
                        // loaded and the compiled predicate is applied in memory, so cost grows
                        // with table size.
                        result = (await _dbAsyncConnection.Table<TEntity>().ToListAsync())?.FindAll(filter.Compile().Invoke);
                    }
                }

                if (result == null || result.Count <= 0)
                    _logger.Warning($"Couldn't find any items matchin the filter expression : {filter}");

                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemsAsync Error: {e.Message}", e);
                // Holds null, or whatever the query assigned before the failure.
                return result;
            }
        }

        public override async Task<TEntity> GetItemAsync(TEntityIdType id)
        {
            try
            {
                // Looks the row up by primary key; a missing row gives null, which is logged and
                // returned.
                var item = await _dbAsyncConnection.FindAsync<TEntity>(id);
                if (item == null)
                {
                    _logger.Warning($"Couldn't find item with id : {id}");
                    return null;
                }

                return item;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemAsync Error: {e.Message}", e);
                return null;
            }
        }

        /// <summary>
        /// Returns the first row matching the filter, or null when there is none, when the filter
        /// is null, or when both query paths fail.
        /// </summary>
        public override async Task<TEntity> GetItemAsync(Expression<Func<TEntity, bool>> filter)
        {
            try
            {
                if (filter == null)
                {
                    _logger.Warning($"Filter is null, can't find any matching item");
                    // TEntity is constrained to a class, so this is null.
                    return default(TEntity);
                }

                TEntity result;
                try
                {
                    result = await _dbAsyncConnection.FindAsync<TEntity>(filter);
                }
                catch (Exception e)
                {
                    _logger.Warning($"Could not use the filter directly with SQLiteEngine : {filter}" + e);

                    try
                    {
                        // The fallback takes the first match in the order the table rows are read.
                        result = (await _dbAsyncConnection.Table<TEntity>().ToListAsync())?.FirstOrDefault(filter.Compile().Invoke);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error($"SQLiteDataAccessor.GetItemAsync Error: {ex.Message}", ex);
                        // An in-memory failure is logged as an error, and the null result then
                        // also triggers the warning below.
                        result = null;
                    }
                }

                if (result == null)
                    _logger.Warning($"Could not find any matching item");

                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemAsync Error: {e.Message}", e);
                return null;
            }
        }

        public override async Task<bool> UpdateItemAsync(TEntity item)
        {
            try
            {
                var resultInt = await _dbAsyncConnection.UpdateAsync(item);

                // UpdateAsync matches the row by primary key; if no row has that key, 0 rows
                // change and the method returns false.
                return resultInt > 0;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.UpdateItemAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> UpdateItemsAsync(IEnumerable<TEntity> items)
        {
            try
            {
                // Opens its own transaction only when none is active, so inside a transaction
                // started with BeginTransactionAsync the updates stay part of that outer work.
                var resultInt = await _dbAsyncConnection.UpdateAllAsync(items, runInTransaction: !_dbAsyncConnection.GetConnection().IsInTransaction);

                // True only if every item updated a row: for 3 items of which 2 match existing
                // keys, 2 != 3 gives false. Count() enumerates items a second time.
                return resultInt == items.Count();
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.UpdateItemsAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> InsertItemAsync(TEntity item)
        {
            try
            {
                // A duplicate primary key makes SQLite raise a constraint error, which is caught
                // and reported as false.
                var resultInt = await _dbAsyncConnection.InsertAsync(item);

                return resultInt > 0;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertItemAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> InsertOrReplaceItemAsync(TEntity item)
        {
            try
            {
                // An existing row with the same primary key is replaced rather than causing a
                // conflict.
                var resultInt = await _dbAsyncConnection.InsertOrReplaceAsync(item);

                return resultInt > 0;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertOrReplaceItemAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> InsertOrReplaceItemsAsync(IEnumerable<TEntity> items)
        {
            try
            {
                var resultInt = 0;

                // Inside an active transaction each item goes through the async connection on its
                // own; otherwise the whole batch runs on the synchronous connection inside one
                // transaction.
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    foreach (var entity in items)
                    {
                        resultInt += await _dbAsyncConnection.InsertOrReplaceAsync(entity);
                    }
                }
                else
                {
                    // The lambda adds to resultInt through the closure, so the count is complete
                    // once the awaited call returns.
                    await _dbAsyncConnection.RunInTransactionAsync(tran => {
                        foreach (var entity in items)
                        {
                            resultInt += tran.InsertOrReplace(entity);
                        }
                    });
                }

                // Every item must report one affected row: 3 items and 3 rows gives true. A null
                // items throws in the loop and ends up in the catch as false.
                return resultInt == items?.Count();
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertOrReplaceItemsAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> InsertItemsAsync(IEnumerable<TEntity> items)
        {
            try
            {    
                var resultInt = await _dbAsyncConnection.InsertAllAsync(items, runInTransaction: !_dbAsyncConnection.GetConnection().IsInTransaction);

                return resultInt == items?.Count();
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertItemsAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> DeleteItemAsync(TEntity item)
        {
            try
            {
                var resultInt = await _dbAsyncConnection.DeleteAsync(item);

                return resultInt > 0;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> DeleteItemsAsync(IEnumerable<TEntity> items)
        {
            try
            {
                var resultInt = 0;

                // Same split as the insert batch: per-item async deletes inside an outer
                // transaction, one transaction for the whole batch otherwise.
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    foreach (var entity in items)
                    {
                        resultInt += await _dbAsyncConnection.DeleteAsync(entity);
                    }
                }
                else
                {
                    await _dbAsyncConnection.RunInTransactionAsync(tran =>
                    {
                        foreach (var entity in items)
                        {
                            // Delete matches by primary key, so an item with no stored row adds 0
                            // and makes the final comparison false.
                            resultInt += tran.Delete(entity);
                        }
                    });
                }

                // An empty sequence deletes nothing and returns true, since 0 equals 0.
                return resultInt == items?.Count();
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemsAsync Error: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// Finds the matching rows first, with the same SQL-or-in-memory fallback as GetItemsAsync,
        /// then deletes them one by one by primary key.
        /// </summary>
        public override async Task<bool> DeleteItemsAsync(Expression<Func<TEntity, bool>> filter)
        {
            try
            {
                int resultInt;
                if (filter == null)
                {
                    _logger.Warning("Filter is null, no matching item");

                    // A null filter deletes nothing and returns false, rather than clearing the
                    // table.
                    return false;
                }

                resultInt = 0;

                //API call to a SQLite Engine
                List<TEntity> items;
                try
                {
                    //Query the SQLite Engine Directly using the filter
                    items = await _dbAsyncConnection.Table<TEntity>().Where(filter).ToListAsync();
                }
                catch (Exception e)
                {
                    //Query in Memory after SQLite Select
                    _logger.Warning("Couldn't apply filter to SQLite Engine." + e);

                    items = (await _dbAsyncConnection.Table<TEntity>().ToListAsync())?.FindAll(filter.Compile().Invoke);
                }

                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    foreach (var elem in items)
                    {
                        resultInt += await _dbAsyncConnection.DeleteAsync(elem);
                    }
                }
                else
                {
                    await _dbAsyncConnection.RunInTransactionAsync(tran =>
                    {
                        foreach (var entity in items)
                        {
                            resultInt += tran.Delete(entity);
                        }
                    });
                }

                // When nothing matches the filter, both sides are 0 and the method returns true.
                return resultInt == items?.Count();

            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemsAsync Error: {e.Message}", e);
                return false;
            }
        }
        
        /// <summary>
        /// Contains no await, so it finishes synchronously on the caller's thread; the other
        /// transaction methods below behave the same way.
        /// </summary>
        public override async Task<(bool transactionBeginResult, string transactionSavePoint)> BeginTransactionAsync()
        {
            // Item1 and Item2 are the success flag and the savepoint name; the name stays empty
            // whenever the flag is false.
            var result = (false, "");
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    // Refuses to start a second transaction; nested points inside an open one go
                    // through SaveTransactionPointAsync.
                    result.Item1 = false;
                    return result;
                }

                // With no transaction open, creating a savepoint starts one; the returned name can
                // later be passed to RollBackTransactionAsync.
                result.Item2 = _dbAsyncConnection.GetConnection().SaveTransactionPoint();
                result.Item1 = true;
                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                result.Item1 = false;
                return result;
            }
        }

        public override async Task<(bool transactionBeginResult, string transactionSavePoint)> SaveTransactionPointAsync()
        {
            var result = (false, "");
            try
            {
                // The mirror of BeginTransactionAsync: a savepoint is only taken when a
                // transaction is already open.
                if (!_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    result.Item1 = false;
                    return result;
                }

                result.Item2 = _dbAsyncConnection.GetConnection().SaveTransactionPoint();
                result.Item1 = true;
                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                result.Item1 = false;
                return result;
            }
        }

        /// <summary>
        /// Returns false when no transaction is open; otherwise commits all work since the
        /// transaction began, savepoints included.
        /// </summary>
        public override async Task<bool> CommitTransactionAsync()
        {
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    _dbAsyncConnection.GetConnection().Commit();
                }
                else
                {
                    return false;

                }
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// With a savepoint name only the changes made after that point are undone; with none the
        /// whole transaction is rolled back.
        /// </summary>
        public override async Task<bool> RollBackTransactionAsync(string transactionSavePoint = null)
        {
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    if (!string.IsNullOrWhiteSpace(transactionSavePoint))
                    {
                        _dbAsyncConnection.GetConnection().RollbackTo(transactionSavePoint);
                    }
                    else
                    {
                        _dbAsyncConnection.GetConnection().Rollback();
                    }
                }
                else
                {
                    // Without an open transaction there is nothing to undo, so the call reports
                    // false.
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                return false;
            }
            return true;
        }
    }
}
