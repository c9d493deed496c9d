/*
 * Base of the accessors that store entities as they are: the reads, writes and transaction steps
 * that each storage engine implements, and the logger they report through.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeRix.Core.Entities;
using PribeRix.Core.Log;

namespace PribeRix.DataAccess.DataAccessor
{
    /// <summary>
    /// Unlike SynotroTransactionalDataAccessorBase, there is no DTO or common-interface type
    /// parameter and no IoC container in the constructor, and filters are expressions over TEntity.
    /// </summary>
    public abstract class SynotroTransactionalSimpleDataAccessorBase<TEntity, TEntityIdType>
        where TEntity : ISynotroEntity<TEntityIdType>
    {
        protected readonly ISynotroLogger _logger;

        protected SynotroTransactionalSimpleDataAccessorBase(ISynotroLogger logger)
        {
            _logger = logger;
        }

        public abstract Task<bool> DropAsync(bool recreate = false);
        public abstract Task<IEnumerable<TEntity>> GetItemsAsync(Expression<Func<TEntity, bool>> filter = null);
        public abstract Task<TEntity> GetItemAsync(TEntityIdType id);
        public abstract Task<TEntity> GetItemAsync(Expression<Func<TEntity, bool>> filter);
        public abstract Task<bool> UpdateItemAsync(TEntity item);
        public abstract Task<bool> UpdateItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> InsertItemAsync(TEntity item);
        public abstract Task<bool> InsertOrReplaceItemAsync(TEntity item);
        public abstract Task<bool> InsertOrReplaceItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> InsertItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> DeleteItemAsync(TEntity item);
        public abstract Task<bool> DeleteItemsAsync(IEnumerable<TEntity> items);
        /// <summary>
        /// Null fits both DeleteItemsAsync overloads, so a null argument needs a cast to choose
        /// this one.
        /// </summary>
        public abstract Task<bool> DeleteItemsAsync(Expression<Func<TEntity, bool>> filter);

        public abstract Task<(bool transactionBeginResult, string transactionSavePoint)> BeginTransactionAsync();
        /// <summary>
        /// SaveTransactionPointAsync reuses the transactionBeginResult and transactionSavePoint
        /// names, whereas the DTO base calls the same elements Success and savePoint.
        /// </summary>
        public abstract Task<(bool transactionBeginResult, string transactionSavePoint)> SaveTransactionPointAsync();
        public abstract Task<bool> CommitTransactionAsync();
        /// <summary>
        /// The save point is optional and defaults to null; what it takes is a string handed out by
        /// BeginTransactionAsync or SaveTransactionPointAsync.
        /// </summary>
        public abstract Task<bool> RollBackTransactionAsync(string transactionSavePoint = null);
    }
}
