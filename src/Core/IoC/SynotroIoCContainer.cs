/*
 * Keeps one registered instance per type; a later registration of the same type replaces it.
 */
using System;
using System.Collections.Generic;

namespace PribeRix.Core.IoC
{
    public class SynotroIoCContainer : ISynotroIoCContainer
    {
        private readonly Dictionary<Type, object> _singletons = new Dictionary<Type, object>();

        public bool CanResolve<T>()
        {
            return _singletons.ContainsKey(typeof(T));
        }

        public T Resolve<T>()
        {
            return (T)_singletons[typeof(T)];
        }

        public void RegisterSingleton<T>(T instance)
        {
            _singletons[typeof(T)] = instance;
        }
    }
}
