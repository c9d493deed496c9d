/*
 * Registers the given key setter as the singleton ISQLiteCipherKeySetter in the shared IoC
 * container.
 */
using static PribeRix.Core.Synotro;

namespace PribeRix.DataAccess.SQLite.Connection
{
    public static class ISQLCipherKeySetterExtension
    {
        public static void RegisterToSynotroIoC(this SQLiteCipherKeySetter sqlCipherKeySetter)
        {
            IoC.RegisterSingleton<ISQLiteCipherKeySetter>(sqlCipherKeySetter);
        }
    }
}
