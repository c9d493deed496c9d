/*
 * Exposes a passphrase or a byte key, plus a KeyType that tells which one is set.
 */
namespace PribeRix.DataAccess.SQLite.Connection
{
    public interface ISQLiteCipherKeySetter
    {
        string PassPhraseKey { get; }
        byte[] ByteKey { get; }
        SQLiteCipherKeyType KeyType { get; }
    }
}
