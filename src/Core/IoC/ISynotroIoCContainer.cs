/*
 * Registers singletons by type and hands them out again.
 */
namespace PribeRix.Core.IoC
{
    public interface ISynotroIoCContainer
    {
        bool CanResolve<T>();
        T Resolve<T>();
        void RegisterSingleton<T>(T instance);
    }
}
