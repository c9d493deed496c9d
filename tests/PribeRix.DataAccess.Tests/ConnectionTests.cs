using System.Threading.Tasks;
using PribeRix.DataAccess.SQLite;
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

        private static bool Opens(string path, object key)
        {
            try
            {
                using (var connection = new SQLiteConnection(new SQLiteConnectionString(path, SQLiteOpenFlags.ReadOnly, false, key)))
                {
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
