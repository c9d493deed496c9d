/*
 * Base of the accessors that store entities through a DTO and take filters written on the common
 * interface that entity and DTO share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeRix.Core.Entities;
using PribeRix.Core.IoC;
using PribeRix.Core.Log;

namespace PribeRix.DataAccess.DataAccessor
{
    /// <summary>
    /// TEntityDTO derives from TEntity and has a parameterless constructor, so GetNewDTOFromEntity
    /// can create one and fill it; TEntity implements TCommonInterface, so a filter on that
    /// interface applies to entity and DTO alike.
    /// </summary>
    public abstract class SynotroTransactionalDataAccessorBase<TEntity, TEntityDTO, TCommonInterface, TEntityIdType>
        where TEntity : ISynotroEntity<TEntityIdType>, TCommonInterface
        where TEntityDTO : TEntity, new()
        where TCommonInterface : ISynotroEntity<TEntityIdType>
    {
        protected readonly ISynotroLogger _logger;

        protected SynotroTransactionalDataAccessorBase(ISynotroLogger logger, ISynotroIoCContainer synotroIoCContainer)
        {
            _logger = logger;
        }

        public abstract Task<bool> DropAsync(bool recreate = false);
        /// <summary>
        /// These filters take TCommonInterface, which the DTO also implements through TEntity, so
        /// an implementer can rewrite them onto the DTO with ExpressionInputTypeChanger.
        /// </summary>
        public abstract Task<IEnumerable<TEntity>> GetItemsAsync(Expression<Func<TCommonInterface, bool>> filter = null);
        public abstract Task<TEntity> GetItemAsync(TEntityIdType id);
        public abstract Task<TEntity> GetItemAsync(Expression<Func<TCommonInterface, bool>> filter);
        public abstract Task<bool> UpdateItemAsync(TEntity item);
        public abstract Task<bool> UpdateItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> InsertItemAsync(TEntity item);
        public abstract Task<bool> InsertOrReplaceItemAsync(TEntity item);
        public abstract Task<bool> InsertOrReplaceItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> InsertItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> DeleteItemAsync(TEntity item);
        public abstract Task<bool> DeleteItemsAsync(IEnumerable<TEntity> items);
        public abstract Task<bool> DeleteItemsAsync(Expression<Func<TCommonInterface, bool>> filter);

        /// <summary>
        /// The tuple elements are named DidInitiate and Success here but transactionBeginResult in
        /// SynotroTransactionalSimpleDataAccessorBase, so code that reads them by name depends on
        /// which base it goes through.
        /// </summary>
        public abstract Task<(bool DidInitiate, string savePoint)> BeginTransactionAsync();
        public abstract Task<(bool Success, string savePoint)> SaveTransactionPointAsync();
        public abstract Task<bool> CommitTransactionAsync();
        public abstract Task<bool> RollBackTransactionAsync(string transactionSavePoint = null);

        /// <summary>
        /// A new DTO holding the entity's values of every property that the common interface
        /// declares, with those of the interfaces it extends, so the key comes along.
        /// </summary>
        protected TEntityDTO GetNewDTOFromEntity(TEntity entity)
        {
            var entityDTO = new TEntityDTO();
            // Type.GetProperties on an interface gives only that interface's own properties, and
            // GetInterfaces gives the interfaces it extends but not itself, hence both lists; for
            // IThing they yield Id from ISynotroEntity<long> plus Name and Count.
            var properties = typeof(TCommonInterface).GetInterfaces()
                .Concat(new[] { typeof(TCommonInterface) })
                .SelectMany(x => x.GetProperties())
                .Where(x => x.CanRead && x.CanWrite);

            foreach (var property in properties)
            {
                // Getting and setting through the interface's PropertyInfo dispatches to the
                // implementing property, so an override such as ThingDto's [PrimaryKey] Id
                // receives the value.
                property.SetValue(entityDTO, property.GetValue(entity));
            }

            return entityDTO;
        }
    }
}
