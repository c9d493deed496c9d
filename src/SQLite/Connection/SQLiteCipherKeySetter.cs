/*
 * Holds one encryption key, either a passphrase or raw bytes. KeyType records which constructor
 * set it, and the other key property stays null.
 */
namespace PribeRix.DataAccess.SQLite.Connection
{
    public class SQLiteCipherKeySetter : ISQLiteCipherKeySetter
    {
        public SQLiteCipherKeySetter(string passphraseKey)
        {
            PassPhraseKey = passphraseKey;
            KeyType = SQLiteCipherKeyType.PassphraseKey;
        }

        public SQLiteCipherKeySetter(byte[] byteKey)
        {
            ByteKey = byteKey;
            KeyType = SQLiteCipherKeyType.ByteKey;
        }
        
        public string PassPhraseKey { get; }
        public byte[] ByteKey { get; }
        public SQLiteCipherKeyType KeyType { get; }
    }
}
