/*
 * Checks that a database written through SynotroSimpleDataAccessorSQLite with an
 * SQLiteCipherKeySetter can be read with its key and not without, once for a passphrase and once
 * for a byte-array key. Opens probes the file directly with sqlite-net, apart from the accessor.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using PribeRix.DataAccess.SQLite;
using PribeRix.DataAccess.SQLite.Connection;
using SQLite;
using Xunit;

namespace PribeRix.DataAccess.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public async Task PassphraseKeyEncryptsTheFile()
        {
            var notes = new SynotroSimpleDataAccessorSQLite<Note>(TestDatabase.Logger, TestDatabase.Locator, TestDatabase.KeySetter);
            Assert.True(await notes.InsertItemAsync(new Note { Text = "secret" }));

            Assert.False(Opens(TestDatabase.Locator.FullPath, null));
            Assert.True(Opens(TestDatabase.Locator.FullPath, TestDatabase.KeySetter.PassPhraseKey));
        }

        [Fact]
        public async Task ByteKeyEncryptsTheFile()
        {
            // A 32-byte array, so the key setter takes its byte-array form instead of a
            // passphrase.
            var byteKey = Enumerable.Range(1, 32).Select(x => (byte)x).ToArray();
            var locator = new SQLiteDbFileLocator("bytes.db3", Path.GetDirectoryName(TestDatabase.Locator.FullPath));
            // Clearing this static field lets the accessor below start without the connection the
            // other tests share; finally puts it back even when the insert fails.
            var shared = typeof(SynotroSQLiteConnection).GetField("_sqliteAsyncConnection", BindingFlags.NonPublic | BindingFlags.Static);
            var testConnection = shared.GetValue(null);
            shared.SetValue(null, null);
            try
            {
                var notes = new SynotroSimpleDataAccessorSQLite<Note>(TestDatabase.Logger, locator, new SQLiteCipherKeySetter(byteKey));
                Assert.True(await notes.InsertItemAsync(new Note { Text = "secret" }));
            }
            finally
            {
                shared.SetValue(null, testConnection);
            }

            Assert.False(Opens(locator.FullPath, null));
            Assert.True(Opens(locator.FullPath, byteKey));
        }

        private static bool Opens(string path, object key)
        {
            try
            {
                using (var connection = new SQLiteConnection(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadOnly, false, key)))
                {
                    // The test counts on a read without the right key throwing SQLiteException,
                    // caught below as false; with the key, sqlite_master lists the table the
                    // insert created, so the count is above zero.
                    return connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master") > 0;
                }
            }
            catch (SQLiteException)
            {
                return false;
            }
        }
    }
}
