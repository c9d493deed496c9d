/*
 * A storage object that gives back the entity it was made from.
 */
namespace PribeRix.Core.Entities
{
    public interface ISynotroEntityDto<TEntity, TEntityIdType>
    {
        TEntity ToEntity();
    }
}
