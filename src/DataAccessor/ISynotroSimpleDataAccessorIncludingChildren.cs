/*
 * The reads and writes that take an entity together with its children.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PribeRix.DataAccess.DataAccessor
{
    /// <summary>
    /// Filters here are written on TEntity itself, not on a common interface as in
    /// SynotroTransactionalDataAccessorBase, and each recursive flag defaults to false.
    /// </summary>
    public interface ISynotroSimpleDataAccessorIncludingChildren<TEntity, TEntityIdType>
    {
        Task<IEnumerable<TEntity>> GetItemsWithChildrenAsync(Expression<Func<TEntity, bool>> filter = null, bool recursive = false);
        Task<TEntity> GetItemWithChildrenAsync(TEntityIdType id, bool recursive = false);
        Task<TEntity> GetItemWithChildrenAsync(Expression<Func<TEntity, bool>> filter, bool recursive = false);
        /// <summary>
        /// Neither update method takes a recursive flag, unlike every insert and delete in this
        /// interface.
        /// </summary>
        Task<bool> UpdateItemWithChildrenAsync(TEntity item);
        Task<bool> UpdateItemsWithChildrenAsync(IEnumerable<TEntity> items);
        Task<bool> InsertItemWithChildrenAsync(TEntity item, bool recursive = false);
        Task<bool> InsertOrReplaceItemWithChildrenAsync(TEntity item, bool recursive = false);
        Task<bool> InsertOrReplaceItemsWithChildrenAsync(IEnumerable<TEntity> items, bool recursive = false);
        Task<bool> InsertItemsWithChildrenAsync(IEnumerable<TEntity> items, bool recursive = false);
        Task<bool> DeleteItemWithChildrenAsync(TEntity item, bool recursive = false);
        Task<bool> DeleteItemsWithChildrenAsync(IEnumerable<TEntity> items, bool recursive = false);
        /// <summary>
        /// Null fits both DeleteItemsWithChildrenAsync overloads, so a caller passing null has to
        /// cast it to the filter or the list type to pick one.
        /// </summary>
        Task<bool> DeleteItemsWithChildrenAsync(Expression<Func<TEntity, bool>> filter, bool recursive = false);
    }
}
