/*
 * The with-children accessor contract with the key fixed to long.
 */
namespace PribeRix.DataAccess.Accessor
{
    public interface ISynotroSimpleDataAccessorIncludingChildren<TEntity> : DataAccessor.ISynotroSimpleDataAccessorIncludingChildren<TEntity, long>
    {
    }
}
