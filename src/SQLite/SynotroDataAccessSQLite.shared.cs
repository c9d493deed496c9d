/*
 * Stores and queries one entity type in a SQLite table, using its DTO type as the table mapping.
 * Entities become DTOs through the base class's GetNewDTOFromEntity before each write, and rows
 * come back as entities through ToEntity. Filters written against the common interface are
 * rewritten for the DTO type; if SQLite cannot run a rewritten filter, the whole table is loaded
 * and filtered in memory. Batch writes join a transaction that is already open, or else wrap
 * themselves in their own transaction. The transaction methods read and change the state of the
 * one shared connection, so BeginTransactionAsync must run while no transaction is open and the
 * others only while one is.
 */
using PribeRix.Core.Entities;
using PribeRix.Core.Helpers;
using PribeRix.Core.IoC;
using PribeRix.Core.Log;
using PribeRix.DataAccess.DataAccessor;
using PribeRix.DataAccess.FileLocator;
using PribeRix.DataAccess.SQLite.Connection;
using SQLite;
using SQLiteNetExtensionsAsync.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeRix.DataAccess.SQLite
{
    public class SynotroDataAccessSQLite<TEntity, TEntityDTO, TCommonInterface, TEntityIdType>
        : SynotroTransactionalDataAccessorBase<TEntity, TEntityDTO, TCommonInterface, TEntityIdType>
        where TEntity : class, ISynotroEntity<TEntityIdType>, TCommonInterface
        where TEntityDTO : class, ISynotroEntityDto<TEntity, TEntityIdType>, TEntity, TCommonInterface, new()
        where TCommonInterface : ISynotroEntity<TEntityIdType>

    {

        /// <summary>
        /// The single connection used by every method; its underlying synchronous connection
        /// (GetConnection) holds the transaction state that the batch and transaction methods
        /// check.
        /// </summary>
        protected SQLiteAsyncConnection _dbAsyncConnection;

        public SynotroDataAccessSQLite(ISynotroLogger logger, ISynotroIoCContainer synotroIoCContainer)
            : base(logger, synotroIoCContainer)
        {
            // When no locator or cipher key setter is registered, the database file defaults to
            // "db.db3" and the connection gets a null key setter.
            IDbFileLocator dbFileLocator = (synotroIoCContainer.CanResolve<IDbFileLocator>())
                    ? synotroIoCContainer.Resolve<IDbFileLocator>()
                    : new SQLiteDbFileLocator("db.db3");

            ISQLiteCipherKeySetter sQLiteCipherKeySetter = (synotroIoCContainer.CanResolve<ISQLiteCipherKeySetter>())
                    ? synotroIoCContainer.Resolve<ISQLiteCipherKeySetter>()
                    : null;

            SynotroSQLiteConnection synotroSQLiteConnection = new SynotroSQLiteConnection(dbFileLocator, sQLiteCipherKeySetter);
            _dbAsyncConnection = synotroSQLiteConnection.GetAsyncConnection();
            // Blocks until the table exists, so any method called after construction can rely on
            // it; sqlite-net creates the table if missing and adds any new mapped columns.
            _dbAsyncConnection.CreateTableAsync<TEntityDTO>().Wait();
        }

        public async override Task<bool> DropAsync(bool recreate = false)
        {
            // The returned int is treated as success when it is not negative; with recreate set,
            // an empty table is created again at once.
            var resultInt = await _dbAsyncConnection.DropTableAsync<TEntityDTO>();

            if (recreate)
                await _dbAsyncConnection.CreateTableAsync<TEntityDTO>();

            return (resultInt >= 0);
        }

        public async override Task<IEnumerable<TEntity>> GetItemsAsync(System.Linq.Expressions.Expression<Func<TCommonInterface, bool>> filter = null)
        {
            if (filter is null)
            {
                List<TEntityDTO> resultDto = await _dbAsyncConnection
                    .Table<TEntityDTO>()
                    .ToListAsync();

                 // Select is lazy, so ToEntity runs only when the caller enumerates the result.
                 return resultDto.Select( x => x.ToEntity());
            }
            else
            {
                Expression<Func<TEntityDTO, bool>> filterForDTO;
                try
                {
                    // If the filter cannot be rewritten for the DTO type, the error is logged and
                    // the method returns null rather than an empty sequence.
                    filterForDTO = ExpressionInputTypeChanger.ChangeInputType<TCommonInterface, TEntityDTO, bool>(filter);
                }
                catch (Exception e)
                {
                    _logger.Error("Could not translate filter : " + filter.ToString(), e);
                    return null;
                }

                List<TEntityDTO> resultDto;
                try
                {
                    resultDto = await _dbAsyncConnection
                        .Table<TEntityDTO>()
                        .Where(filterForDTO)
                        .ToListAsync();
                }
                catch (Exception e)
                {
                    // Fallback when sqlite-net cannot translate the expression to SQL: every row
                    // is loaded and the compiled filter is tested on each one, so the cost grows
                    // with table size.
                    _logger.Warning("Could use the filter directly with SQLiteEngine : " + filter.ToString() + e.ToString());
                    resultDto = (await _dbAsyncConnection
                        .Table<TEntityDTO>()
                        .ToListAsync())
                        .FindAll(filterForDTO.Compile().Invoke);
                }

                return resultDto?.Select(x => x.ToEntity());
            }
        }

        public async override Task<TEntity> GetItemAsync(TEntityIdType id)
        {
            // Lookup by primary key; a missing row gives null, which becomes a null entity.
            TEntityDTO item = await _dbAsyncConnection
                .FindAsync<TEntityDTO>(id);
            return item?.ToEntity();
        }

        public async override Task<TEntity> GetItemAsync(Expression<Func<TCommonInterface, bool>> filter)
        {
            if (filter is null)
            {
                // TEntity is a class, so this returns null.
                return default(TEntity);
            }

            Expression<Func<TEntityDTO, bool>> filterForDTO;
            try
            {
                filterForDTO = ExpressionInputTypeChanger.ChangeInputType<TCommonInterface, TEntityDTO, bool>(filter);
            }
            catch (Exception e)
            {
                _logger.Error("Could not translate filter : " + filter.ToString(), e);
                return default(TEntity);
            }

            TEntityDTO item;
            try
            {
                // Returns the first matching row, or null when none match.
                item = await _dbAsyncConnection
                    .FindAsync<TEntityDTO>(filterForDTO);
            }
            catch (Exception e)
            {
                _logger.Warning("Could use the filter directly with SQLiteEngine : " + filter.ToString() + e.ToString());
                item = (await _dbAsyncConnection
                    .Table<TEntityDTO>()
                    .ToListAsync())
                    .Find(filterForDTO.Compile().Invoke);
            }

            return item?.ToEntity();
        }

        public async override Task<bool> UpdateItemAsync(TEntity item)
        {
            TEntityDTO entityDTO = GetNewDTOFromEntity(item);

            var resultInt = await _dbAsyncConnection
                    .UpdateAsync(entityDTO);
            // UpdateAsync matches on primary key and returns the rows changed, so 0 (no row with
            // that key) gives false.
            return (resultInt > 0);
        }

        public async override Task<bool> UpdateItemsAsync(IEnumerable<TEntity> items)
        {

            // The DTOs are built lazily while UpdateAllAsync enumerates them, and items is
            // enumerated again by Count() below.
            IEnumerable<TEntityDTO> entityDTOs = items.Select(x => GetNewDTOFromEntity(x));
            int resultInt = 0;

            resultInt = await _dbAsyncConnection
                .UpdateAllAsync(entityDTOs);
            // True only if every item matched a row: 3 items with 2 existing keys give 2 != 3, so
            // false.
            return (resultInt == items.Count());
        }

        public async override Task<bool> InsertItemAsync(TEntity item)
        {
            TEntityDTO entityDTO = GetNewDTOFromEntity(item);

            // Returns the rows inserted; a primary-key clash throws from sqlite-net instead of
            // returning 0.
            var resultInt = await _dbAsyncConnection
                     .InsertAsync(entityDTO);

            return (resultInt > 0);
        }

        public async override Task<bool> InsertOrReplaceItemAsync(TEntity item)
        {
            TEntityDTO entityDTO = GetNewDTOFromEntity(item);

            // Replaces a row with the same primary key, or inserts one when the key is new.
            var resultInt = await _dbAsyncConnection
                     .InsertOrReplaceAsync(entityDTO);

            return (resultInt > 0);
        }

        public async override Task<bool> InsertOrReplaceItemsAsync(IEnumerable<TEntity> items)
        {
            IEnumerable<TEntityDTO> entityDTOs = items.Select(x => GetNewDTOFromEntity(x));
            int resultInt = 0;

            // With a transaction already open, each row is written directly so it becomes part of
            // that transaction and commit or rollback stays with its owner.
            if (_dbAsyncConnection.GetConnection().IsInTransaction)
            {
                foreach (var entityDTO in entityDTOs)
                {
                    resultInt += await _dbAsyncConnection
                        .InsertOrReplaceAsync(entityDTO);
                }
            }
            else
            {
                // Otherwise the whole batch runs in one transaction, which sqlite-net rolls back
                // if any write throws.
                await _dbAsyncConnection
                    .RunInTransactionAsync((tran) =>
                    {
                        foreach (var entityDTO in entityDTOs)
                        {
                            // resultInt is captured by the lambda, so it holds the total once the
                            // awaited call returns.
                            resultInt += tran.InsertOrReplace(entityDTO);
                        }
                    });
            }

            // Each InsertOrReplace counts one row, so 4 items give true only if all 4 writes
            // counted.
            return (resultInt == items.Count());
        }

        public async override Task<bool> InsertItemsAsync(IEnumerable<TEntity> items)
        {
            IEnumerable<TEntityDTO> entityDTOs = items.Select(x => GetNewDTOFromEntity(x));
            int resultInt = 0;

            // Returns the number of rows inserted, compared below with the item count.
            resultInt = await _dbAsyncConnection
                .InsertAllAsync(entityDTOs);

            return (resultInt == items.Count());
        }

        public async override Task<bool> DeleteItemAsync(TEntity item)
        {
            // Deletion goes by the DTO's primary key; other field values do not matter.
            TEntityDTO entityDTO = GetNewDTOFromEntity(item);

            var resultInt = await _dbAsyncConnection
                    .DeleteAsync(entityDTO);

            return (resultInt > 0);
        }

        public async override Task<bool> DeleteItemsAsync(IEnumerable<TEntity> items)
        {
            IEnumerable<TEntityDTO> entityDTOs = items.Select(x => GetNewDTOFromEntity(x));
            int resultInt = 0;

            if (_dbAsyncConnection.GetConnection().IsInTransaction)
            {
                foreach (var entityDTO in entityDTOs)
                {
                    resultInt += await _dbAsyncConnection
                        .DeleteAsync(entityDTO);
                }
            }
            else
            {
                await _dbAsyncConnection
                    .RunInTransactionAsync((tran) =>
                    {
                        foreach (var entityDTO in entityDTOs)
                        {
                            resultInt += tran.Delete(entityDTO);
                        }
                    });
            }

            // Items whose key has no row count 0, so any missing row makes the result false.
            return (resultInt == items.Count());
        }

        public async override Task<bool> DeleteItemsAsync(Expression<Func<TCommonInterface, bool>> filter)
        {
            // A null filter deletes nothing and reports failure rather than matching every row.
            if (filter is null)
                return false;


            Expression<Func<TEntityDTO, bool>> filterForDTO;
            try
            {
                 filterForDTO = ExpressionInputTypeChanger.ChangeInputType<TCommonInterface, TEntityDTO, bool>(filter);
            }
            catch (Exception e)
            {
                _logger.Error("Could not translate filter : " + filter.ToString(), e);
                return false;
            }

            int itemsCount = 0;
            int resultInt = 0;


            // The same split as the other batch methods: join the open transaction, or else select
            // and delete inside a new one.
            if (_dbAsyncConnection.GetConnection().IsInTransaction)
            {
                List<TEntityDTO> resultDto;
                try
                {
                    resultDto = await _dbAsyncConnection
                        .Table<TEntityDTO>()
                        .Where(filterForDTO)
                        .ToListAsync();
                }
                catch (Exception e)
                {
                    _logger.Warning("Couldn't apply filter to SQLite Engine." + e.ToString());
                    resultDto = (await _dbAsyncConnection
                        .Table<TEntityDTO>()
                        .ToListAsync())
                        .FindAll(filterForDTO.Compile().Invoke);
                }

                // Holds how many rows matched, to compare with how many deletes took effect.
                itemsCount = resultDto.Count();

                foreach (TEntityDTO item in resultDto)
                {
                    resultInt += await _dbAsyncConnection
                        .DeleteAsync(item);
                }

            }
            else
            {
                // Selecting and deleting inside the same transaction means the rows deleted are
                // the rows that were read.
                await _dbAsyncConnection
                       .RunInTransactionAsync((tran) =>
                       {
                           List<TEntityDTO> resultDto;
                           try
                           {
                               resultDto = tran
                                   .Table<TEntityDTO>()
                                   .Where(filterForDTO)
                                   .ToList();
                           }
                           catch (Exception e)
                           {
                               // Same in-memory fallback, run on the transaction's own connection.
                               _logger.Warning("Couldn't apply filter to SQLite Engine." + e.ToString());
                               resultDto = tran
                                   .Table<TEntityDTO>()
                                   .ToList()
                                   .FindAll(filterForDTO.Compile().Invoke);
                           }

                           itemsCount = resultDto.Count();

                           foreach (TEntityDTO item in resultDto)
                           {
                               resultInt += tran
                                   .Delete(item);
                           }

                       });

            }

            // Zero matches give 0 == 0 and so true; 5 matches with 4 deletes give false.
            return (itemsCount == resultInt);
        }

        /// <summary>
        /// Returns false with an empty savepoint when a transaction is already open, telling the
        /// caller it did not start one and does not own it.
        /// </summary>
        public override async Task<(bool DidInitiate, string savePoint)> BeginTransactionAsync()
        {
            (bool success, string savePoint) result = (false, string.Empty);
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    result.success = false;
                    return result;
                }

                // sqlite-net's SaveTransactionPoint begins a transaction when none is open and
                // returns a savepoint name that RollBackTransactionAsync can later take.
                result.savePoint = _dbAsyncConnection.GetConnection().SaveTransactionPoint();
                result.success = true;
                return result;
            }
            catch (Exception e)
            {
                _logger.Error("SynotroDataAccessSQLite.BeginTransactionAsync Error: " + e.Message, e);
                result.success = false;
                return result;
            }
        }

        public override async Task<(bool Success, string savePoint)> SaveTransactionPointAsync()
        {
            (bool success, string savePoint) result = (false, string.Empty);
            try
            {
                // Only adds a savepoint inside an existing transaction; it never starts one here.
                if (!_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    result.success = false;
                    return result;
                }

                result.savePoint = _dbAsyncConnection.GetConnection().SaveTransactionPoint();
                result.success = true;
                return result;
            }
            catch (Exception e)
            {
                _logger.Error("SynotroDataAccessSQLite.BeginTransactionAsync Error: " + e.Message, e);
                result.success = false;
                return result;
            }
        }

        public override async Task<bool> CommitTransactionAsync()
        {
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    // Commits the whole transaction, including work after any savepoints.
                    _dbAsyncConnection.GetConnection().Commit();
                }
                else
                {
                    // With no open transaction there is nothing to commit, so false is returned.
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.Error("SynotroDataAccessSQLite.BeginTransactionAsync Error: " + e.Message, e);
                return false;
            }

            return true;
        }

        public override async Task<bool> RollBackTransactionAsync(string transactionSavePoint = null)
        {
            try
            {
                if (_dbAsyncConnection.GetConnection().IsInTransaction)
                {
                    // A non-blank savepoint undoes only the work after that point and keeps the
                    // transaction open; null or blank undoes the whole transaction.
                    if (!String.IsNullOrWhiteSpace(transactionSavePoint))
                        _dbAsyncConnection.GetConnection().RollbackTo(transactionSavePoint);
                    else
                        _dbAsyncConnection.GetConnection().Rollback();
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                _logger.Error("SynotroDataAccessSQLite.BeginTransactionAsync Error: " + e.Message, e);
                return false;
            }

            return true;
        }
    }
}
