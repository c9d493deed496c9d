/*
 * Implements generic SQLite storage for one entity type, with plain table access and a second set
 * of methods that also load and save related child objects through the SQLiteNetExtensions async
 * extensions. Every method catches its own exceptions, logs them, and returns false, null or
 * default instead of throwing, so callers learn of failure only through the return value and the
 * log. Filtered reads first try to translate the expression into SQL and, if that throws, load the
 * whole table and apply the compiled predicate in memory. Batch writes check whether the shared
 * connection is already in a transaction: if not they open one, otherwise they join the caller's
 * transaction. The transaction methods let a caller open, savepoint, commit and roll back that
 * shared transaction in that order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeRix.Core.Entities;
using PribeRix.Core.Log;
using PribeRix.DataAccess.DataAccessor;
using PribeRix.DataAccess.FileLocator;
using PribeRix.DataAccess.SQLite.Connection;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;

namespace PribeRix.DataAccess.SQLite
{
    /// <summary>
    /// Data accessor for TEntity keyed by TEntityIdType; the connection field and logger come from
    /// the base class, and the new() and class constraints let sqlite-net build entities and let
    /// results be compared with null.
    /// </summary>
    public class SynotroSimpleDataAccessorWithChildrenSQLite<TEntity, TEntityIdType> : SynotroSimpleDataAccessorSQLite<TEntity, TEntityIdType>, ISynotroSimpleDataAccessorIncludingChildren<TEntity, TEntityIdType>
        where TEntity : class, ISynotroEntity<TEntityIdType>, new()
    {
        
        /// <summary>
        /// Only forwards its arguments; the file locator and cipher key setter are optional and
        /// handed to the base class as null when omitted.
        /// </summary>
        public SynotroSimpleDataAccessorWithChildrenSQLite(ISynotroLogger logger, IDbFileLocator sqLiteDbFileLocator = null, ISQLiteCipherKeySetter sqLiteCipherKeySetter = null) : base(logger, sqLiteDbFileLocator, sqLiteCipherKeySetter) 
        {
        
        }

        #region implemented abstract members of SynotroSimpleDataAccessorSQLite

        /// <summary>
        /// Drop the table
        /// <param name="recreate">Just empty the table if true, else drop it</param>
        /// </summary>
        public override async Task<bool> DropAsync(bool recreate = false)
        {
            try
            {
                // Holds the row count reported by SQLite; it stays 0 unless one of the two calls
                // below returns.
                var resultInt = 0;
                // With recreate true, rows are removed with a raw DELETE whose table name is the
                // CLR type name, so the table and its schema are kept; otherwise the table itself
                // is dropped.
                if (recreate)
                    resultInt = await _dbAsyncConnection.ExecuteAsync($"DELETE FROM {typeof(TEntity).Name}");
                else
                    resultInt = await _dbAsyncConnection.DropTableAsync<TEntity>();

                // Any non-negative count is success, so clearing an already empty table (0 rows)
                // still returns true.
                return resultInt >= 0;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DropAsync Error: {e.Message}", e);
                return false;
            }
        }

        /// <summary>
        /// Gets the items list with filter.
        /// If the filter works, we get the list from SQLite Engine
        /// Otherwise, we get all the table and apply the filter
        /// </summary>
        /// <returns>The items.</returns>
        /// <param name="filter">Optional filter for the query</param>
        public override async Task<IEnumerable<TEntity>> GetItemsAsync(Expression<Func<TEntity, bool>> filter = null)
        {
            // Declared outside the try so the catch can return whatever was loaded; on an early
            // failure this is null, not an empty list.
            IEnumerable<TEntity> result = null;
            try
            {
                #region Try SQL Query
                // A null filter skips translation and returns the whole table.
                if (filter != null)
                {
                    try
                    {
                        // sqlite-net translates the expression to SQL; an expression it cannot
                        // translate throws here and triggers the fallback.
                        result = await _dbAsyncConnection.Table<TEntity>().Where(filter).ToListAsync();
                    }
                    catch (Exception e)
                    {
                        // The fallback reads every row into memory and applies the compiled
                        // predicate, so it costs a full table scan on each call.
                        _logger.Warning($"Could use the filter directly with SQLiteEngine : {filter}{e}");
                        var onMemoryList = await _dbAsyncConnection.Table<TEntity>().ToListAsync();
                        result = onMemoryList.FindAll(filter.Compile().Invoke);

                    }
                }
                else
                    result = await _dbAsyncConnection.Table<TEntity>().ToListAsync();
                #endregion
                
                // An empty or null result is only logged as a warning; the caller still receives
                // it unchanged.
                if (result == null || !result.Any())
                    _logger.Warning($"Couldn't find any items matchin the filter expression : {filter}");
                
                return result;

            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemsAsync Error: {e.Message}", e);
                // Returns null if the failure happened before any assignment, or an already filled
                // list if a later step threw.
                return result;
            }
        }

        public override async Task<TEntity> GetItemAsync(TEntityIdType id)
        {
            try
            {
                // Lookup by primary key; a missing row yields null and is not treated as an error.
                var item = await _dbAsyncConnection.FindAsync<TEntity>(id);
                if (item == null)
                    _logger.Warning($"Couldn't find item with id : {id}");
                return item;
                
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemAsync Error: {e.Message}", e);
                return default(TEntity);
            }
        }

        public override async Task<TEntity> GetItemAsync(Expression<Func<TEntity, bool>> filter)
        {
            TEntity result = null;
            // A null filter returns at once, before the try, so the finally block below does not
            // log a second warning.
            if (filter == null)
            {
                _logger.Warning("Filter is null, can't find any matching item");
                return default (TEntity);
            }
                
            try
            {
                // Returns the first row matching the translated expression, or null when none
                // matches.
                result = await _dbAsyncConnection.FindAsync<TEntity>(filter);
            }
            catch (Exception e)
            {
                _logger.Warning($"Could not use the filter directly with SQLiteEngine : {filter}{e}");
                try
                {
                    // Fallback loads the whole table and takes the first match of the compiled
                    // predicate; a failure here is logged as an error and leaves result null.
                    result = (await _dbAsyncConnection.Table<TEntity>().ToListAsync()).FirstOrDefault(filter.Compile());
                }
                catch (Exception ex)
                {
                    _logger.Error($"SQLiteDataAccessor.GetItemAsync Error: {ex.Message}", ex);
                    result = default(TEntity);
                }
            }
            finally
            {
                // Runs on every path after the try, so a not-found result and a failed lookup
                // produce the same warning.
                if (result == null)
                    _logger.Warning($"Could not find any matching item");
            }
            
            return result;

        }

        public override async Task<bool> UpdateItemAsync(TEntity item)
        {
            try
            {
                var resultInt = await _dbAsyncConnection.UpdateAsync(item);

                // A count of 0 means no row had the item's primary key; that case returns false
                // without logging anything.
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
                // The second argument asks sqlite-net to wrap the batch in its own transaction
                // only when none is open, so a caller's transaction is joined rather than nested.
                var resultInt = await _dbAsyncConnection.UpdateAllAsync(items,!_dbAsyncConnection.GetConnection().IsInTransaction);

                // Success requires one updated row per item: with 5 items and only 4 matching keys
                // the result is 4, which returns false even though the 4 updates are kept.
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
                var resultInt = await _dbAsyncConnection.InsertOrReplaceAsync(item);

                // InsertOrReplace counts 1 for a fresh insert as well as a replacement, so any
                // successful write returns true.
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
            var resultInt = 0;
            try
            {
                // When no transaction is open, all items are written inside one new transaction so
                // a failure rolls back the whole batch.
                if (!_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    await _dbAsyncConnection.RunInTransactionAsync(tran =>
                    {
                        foreach (var item in items)
                        {
                            // The lambda runs on the synchronous connection and adds to the
                            // captured counter; the count is final once RunInTransactionAsync has
                            // been awaited.
                            resultInt += tran.InsertOrReplace(item);
                        }
                    });
                }
                else
                {
                    foreach (var item in items)
                    {
                        // Inside the caller's transaction each item is written separately; a
                        // failure part way leaves earlier writes for the caller to commit or roll
                        // back.
                        resultInt += await _dbAsyncConnection.InsertOrReplaceAsync(item);
                    }
                }
                // Compares the summed row counts with the item count; for 3 items each reporting 1
                // the sum is 3 and the method returns true, and an empty list gives 0 == 0, also
                // true.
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
                // Same transaction rule as UpdateItemsAsync; the return value is true only when
                // every item produced one inserted row.
                var resultInt = await _dbAsyncConnection.InsertAllAsync(items, !_dbAsyncConnection.GetConnection().IsInTransaction);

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
                // Deletes by the item's primary key; a count of 0 means no matching row existed.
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
                // Same transaction choice as InsertOrReplaceItemsAsync: one new transaction for
                // the batch, or per-item deletes inside the caller's transaction.
                if (!_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    await _dbAsyncConnection.RunInTransactionAsync(tran =>
                    {
                        foreach (var item in items)
                        {
                            resultInt += tran.Delete(item);
                        }
                    });
                }
                else
                {
                    foreach (var item in items)
                    {
                        resultInt += await _dbAsyncConnection.DeleteAsync(item);
                    }
                }

                // True only if every item removed exactly one row; an item whose key was not found
                // makes the sum fall short and the result false.
                return resultInt == items?.Count();
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemsAsync Error: {e.Message}", e);
                return false;
            }
        }

        public override async Task<bool> DeleteItemsAsync(Expression<Func<TEntity, bool>> filter)
        {
            try
            {
                List<TEntity> items = null;
                // Unlike GetItemsAsync, a null filter here deletes nothing and returns false, so
                // it never clears the table by accident.
                if (filter == null)
                {
                    _logger.Warning($"Filter is null, no matching item");
                    return false;
                }
                else
                {
                    try
                    {
                        // Matching rows are loaded first and then deleted one by one by primary
                        // key, rather than sent as a single filtered DELETE.
                        items = await _dbAsyncConnection.Table<TEntity>().Where(filter).ToListAsync();
                    }
                    catch (Exception e)
                    {
                        _logger.Warning($"Couldn't apply filter to SQLite Engine.{e}");
                        var onMemoryList = await _dbAsyncConnection.Table<TEntity>().ToListAsync();
                        // The fallback applies the compiled predicate to the whole table in
                        // memory, as in GetItemsAsync.
                        items = onMemoryList?.FindAll(filter.Compile().Invoke);
                    }
                }

                // From here the deletion follows the same transaction choice as DeleteItemsAsync
                // on a list.
                var resultInt = 0;
                if (!_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    await _dbAsyncConnection.RunInTransactionAsync(tran =>
                    {
                        foreach (var item in items)
                        {
                            resultInt += tran.Delete(item);
                        }
                    });
                }
                else
                {
                    foreach (var item in items)
                    {
                        resultInt += await _dbAsyncConnection.DeleteAsync(item);
                    }
                }

                // When nothing matched, both counts are 0 and the method returns true.
                return resultInt == items?.Count;
                
                
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemsAsync Error: {e.Message}", e);
                return false;
            }
        }

        

        /// <summary>
        /// The body awaits nothing, so the method completes synchronously and hands back an already
        /// finished Task.
        /// </summary>
        public override async Task<(bool transactionBeginResult,string transactionSavePoint)> BeginTransactionAsync()
        {
            var result = (transactionBeginResult: false, transactionSavePoint: string.Empty);
            try
            {
                // Refuses to start while a transaction is open, returning false with an empty
                // savepoint name; SaveTransactionPointAsync is the call for nesting.
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    result.transactionBeginResult = false;
                    return result;

                }

                // sqlite-net's SaveTransactionPoint begins a transaction when none is open and
                // returns the savepoint name that RollBackTransactionAsync can later roll back to.
                result.transactionSavePoint = _dbAsyncConnection.GetConnection().SaveTransactionPoint();
                result.transactionBeginResult = true;
                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                result.transactionBeginResult = false;
                return result;
            }
            
        }

        public override async Task<(bool transactionBeginResult, string transactionSavePoint)> SaveTransactionPointAsync()
        {
            var result = (transactionBeginResult: false, transactionSavePoint: string.Empty);
            try
            {
                // The reverse condition of BeginTransactionAsync: a savepoint is only taken inside
                // an open transaction, otherwise false is returned.
                if (!_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    result.transactionBeginResult = false;
                    return result;
                }

                // The returned name identifies this savepoint; passing it to
                // RollBackTransactionAsync undoes only the work done after it.
                result.transactionSavePoint = _dbAsyncConnection.GetConnection().SaveTransactionPoint();
                result.transactionBeginResult = true;
                return result;
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                result.transactionBeginResult = false;
                return result;
            }
        }

        public override async Task<bool> CommitTransactionAsync()
        {
            try
            {
                // Returns false, without logging, when there is no open transaction to commit.
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    // Commits the whole transaction on the shared connection, including every
                    // savepoint taken since BeginTransactionAsync.
                    _dbAsyncConnection.GetConnection().Commit();
                }
                else
                    return false;

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                return false;
            }

        }

        public override async Task<bool> RollBackTransactionAsync(string transactionSavePoint = null)
        {
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    // A non-blank savepoint name undoes the work after that savepoint and keeps
                    // the transaction open; null or blank rolls back the whole transaction.
                    if(!string.IsNullOrWhiteSpace(transactionSavePoint))
                        _dbAsyncConnection.GetConnection().RollbackTo(transactionSavePoint);
                    else
                        _dbAsyncConnection.GetConnection().Rollback();
                }
                else
                    return false;

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SynotroDataAccessSQLite.BeginTransactionAsync Error: {e.Message}", e);
                return false;
            }
        }

        #endregion
        
        /// <summary>
        /// Same filter strategy as GetItemsAsync, but each row also gets its relationship
        /// properties filled; recursive makes the extension load the children's own relationships
        /// too.
        /// </summary>
        public async Task<IEnumerable<TEntity>> GetItemsWithChildrenAsync(Expression<Func<TEntity, bool>> filter = null, bool recursive = false)
        {
            IEnumerable<TEntity> result = null;
            try
            {
                #region Try SQL Query

                if (filter != null)
                {
                    try
                    {
                        result = await _dbAsyncConnection.GetAllWithChildrenAsync<TEntity>(filter, recursive);
                    }
                    catch (Exception e)
                    {
                        _logger.Warning($"Could not use the filter directly with SQLiteEngine : {filter}{e}");
                        // The fallback loads every row together with its children before filtering
                        // in memory, which can be much heavier than the plain-table fallback.
                        var onMemoryList = await _dbAsyncConnection.GetAllWithChildrenAsync<TEntity>(null, recursive);
                        result = onMemoryList.FindAll(filter.Compile().Invoke);
                    }
                }
                else
                    result = await _dbAsyncConnection.GetAllWithChildrenAsync<TEntity>(null, recursive);
                #endregion

                // As in GetItemsAsync, an empty result is only a warning and is returned as is; an
                // exception returns whatever result held, possibly null.
                if (result == null || !result.Any())
                    _logger.Warning($"Couldn't find any items matchin the filter expression : {filter}");
                
                return result;

            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemsWithChildrenAsync Error: {e.Message}", e);
                return result;
            }
        }
        
        public async Task<TEntity> GetItemWithChildrenAsync(TEntityIdType id, bool recursive = false)
        {
            try
            {
                // Loads by primary key and then fills relationships; a missing row is returned as
                // null with a warning.
                var item = await _dbAsyncConnection.GetWithChildrenAsync<TEntity>(id,recursive);
                if (item == null)
                    _logger.Warning($"Couldn't find item with id : {id}");
                return item;
                
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.GetItemWithChildrenAsync Error: {e.Message}", e);
                return default(TEntity);
            }
        }

        public async Task<TEntity> GetItemWithChildrenAsync(Expression<Func<TEntity, bool>> filter, bool recursive = false)
        {
            TEntity result = null;
            if (filter == null)
            {
                _logger.Warning("Filter is null, can't find any matching item");
                return default (TEntity);
            }
                
            try
            {
                // Tries the translated filter first; if it throws, the catch below loads all rows
                // with children and searches them in memory.
                result = await _dbAsyncConnection.GetWithChildrenAsync<TEntity>(filter, recursive);
            }
            catch (Exception e)
            {
                _logger.Warning($"Could not use the filter directly with SQLiteEngine : {filter}{e}");
                try
                {
                    // Takes the first in-memory match of the compiled predicate; if this also
                    // fails, the error is logged and result stays null.
                    result = (await _dbAsyncConnection.GetAllWithChildrenAsync<TEntity>(null, recursive)).FirstOrDefault(filter.Compile());
                }
                catch (Exception ex)
                {
                    _logger.Error($"SQLiteDataAccessor.GetItemWithChildrenAsync Error: {ex.Message}", ex);
                    result = default(TEntity);
                }
                
            }
            finally
            {
                if (result == null)
                    _logger.Warning($"Could not find any matching item");
            }
            
            return result;
        }

        public async Task<bool> UpdateItemWithChildrenAsync(TEntity item)
        {
            try
            {
                // UpdateWithChildrenAsync returns no count, so true here only means no exception
                // was thrown, not that a row changed.
                await _dbAsyncConnection.UpdateWithChildrenAsync(item);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.UpdateItemWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }

        public async Task<bool> UpdateItemsWithChildrenAsync(IEnumerable<TEntity> items)
        {
            try
            {
                // Items are updated one after another with no transaction opened here, so an
                // exception leaves earlier items updated and returns false.
                foreach (var item in items)
                {
                    await _dbAsyncConnection.UpdateWithChildrenAsync(item);
                }

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.UpdateItemsWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }

        public async Task<bool> InsertItemWithChildrenAsync(TEntity item, bool recursive = false)
        {
            try
            {
                // recursive asks the extension to insert related objects as well; true again means
                // only that no exception occurred.
                await _dbAsyncConnection.InsertWithChildrenAsync(item, recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertItemWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }
        
        public async Task<bool> InsertOrReplaceItemWithChildrenAsync(TEntity item, bool recursive = false)
        {
            try
            {
                await _dbAsyncConnection.InsertOrReplaceWithChildrenAsync(item, recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertOrReplaceItemWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }

        public async Task<bool> InsertOrReplaceItemsWithChildrenAsync(IEnumerable<TEntity> items, bool recursive = false)
        {
            try
            {
                // The whole batch is passed to the extension in one call; only an exception makes
                // this return false.
                await _dbAsyncConnection.InsertOrReplaceAllWithChildrenAsync(items, recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertOrReplaceItemsWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }
        
        public async Task<bool> InsertItemsWithChildrenAsync(IEnumerable<TEntity> items, bool recursive = false)
        {
            try
            {
                await _dbAsyncConnection.InsertAllWithChildrenAsync(items, recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.InsertItemsWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }

        public async Task<bool> DeleteItemWithChildrenAsync(TEntity item, bool recursive = false)
        {
            try
            {
                // Extension overload of DeleteAsync whose second argument controls cascading
                // deletion of related objects.
                await _dbAsyncConnection.DeleteAsync(item, recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }

        public async Task<bool> DeleteItemsWithChildrenAsync(IEnumerable<TEntity> items, bool recursive = false)
        {
            try
            {
                // Deletes all given items in one extension call, cascading to children when
                // recursive is true.
                await _dbAsyncConnection.DeleteAllAsync(items,recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemsWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }

        public async Task<bool> DeleteItemsWithChildrenAsync(Expression<Func<TEntity, bool>> filter, bool recursive = false)
        {
            try
            {
                // Reuses GetItemsWithChildrenAsync, so a null filter selects every row, and a
                // lookup that failed there returns null or an empty result instead of throwing.
                var items = await GetItemsWithChildrenAsync(filter,recursive);
                // Nothing is deleted when no items were found, and the method still returns true
                // in that case.
                if (items?.Any() ?? false)
                    await _dbAsyncConnection.DeleteAllAsync(items,recursive);

                return true;
            }
            catch (Exception e)
            {
                _logger.Error($"SQLiteDataAccessor.DeleteItemsWithChildrenAsync Error: {e.Message}", e);
                return false;
            }
        }
        
        
    }
}
