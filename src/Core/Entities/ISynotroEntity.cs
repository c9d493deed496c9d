/*
 * An entity that the accessors store: it carries its key in Id. The non-generic form fixes the key
 * to long.
 */
namespace PribeRix.Core.Entities
{
    public interface ISynotroEntity<TEntityIdType>
    {
        TEntityIdType Id { get; set; }
    }

    public interface ISynotroEntity : ISynotroEntity<long>
    {
    }
}
