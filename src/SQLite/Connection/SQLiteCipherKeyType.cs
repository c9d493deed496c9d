/*
 * Tells whether a key setter carries a passphrase or raw bytes.
 */
namespace PribeRix.DataAccess.SQLite.Connection
{
    public enum SQLiteCipherKeyType
    {
        PassphraseKey,
        ByteKey
    }
}
