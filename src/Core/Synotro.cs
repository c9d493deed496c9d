/*
 * Holds the container that the library's classes look up shared services in.
 */
using PribeRix.Core.IoC;

namespace PribeRix.Core
{
    public static class Synotro
    {
        public static ISynotroIoCContainer IoC = new SynotroIoCContainer();
    }
}
