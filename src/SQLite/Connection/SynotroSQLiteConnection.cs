/*
 * Opens one on-device database connection lazily and returns that same instance to every caller.
 * The constructor only resolves the file path, falling back to the default locator, and keeps the
 * optional key setter. GetAsyncConnection builds the connection string on its first call and
 * stores the connection in a static field.
 */
using System;
using PribeRix.DataAccess.FileLocator;
using SQLite;

namespace PribeRix.DataAccess.SQLite.Connection
{
    public class SynotroSQLiteConnection : ISynotroSQLiteCon
    {
        private string _dbPath;
        /// <summary>
        /// Static, so every instance shares one connection, even instances built with another path
        /// or key; the first caller's settings win.
        /// </summary>
        private static volatile SQLiteAsyncConnection _sqliteAsyncConnection;
        private static readonly object _connectionLock = new object();
        private readonly ISQLiteCipherKeySetter _sqLiteCipherKeySetter = null;

        public SynotroSQLiteConnection(IDbFileLocator sqLiteDbFileLocator = null, ISQLiteCipherKeySetter sqLiteCipherKeySetter = null)
        {
            if (sqLiteDbFileLocator == null)
            {
                sqLiteDbFileLocator = new SQLiteDbFileLocator();
            }

            if (sqLiteCipherKeySetter != null)
                _sqLiteCipherKeySetter = sqLiteCipherKeySetter;

            _dbPath = sqLiteDbFileLocator.FullPath;
        }

        public SQLiteAsyncConnection GetAsyncConnection()
        {
            if (_sqliteAsyncConnection != null)
                return _sqliteAsyncConnection;

            lock (_connectionLock)
            {
                if (_sqliteAsyncConnection != null)
                    return _sqliteAsyncConnection;

                var sqlCConnectionString = new SQLiteConnectionString(_dbPath,
                    SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex,
                    false);

                Console.WriteLine("========= SQLCIPHER =======");
                if (_sqLiteCipherKeySetter != null)
                {
                    // A setter built with a byte key gives that key, else its passphrase; a blank
                    // passphrase opens the file without a key.
                    bool byteKey = _sqLiteCipherKeySetter.KeyType == SQLiteCipherKeyType.ByteKey;
                    if (byteKey || !string.IsNullOrWhiteSpace(_sqLiteCipherKeySetter.PassPhraseKey))
                    {
                        sqlCConnectionString = new SQLiteConnectionString(_dbPath,
                            SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex, false,
                            byteKey ? (object)_sqLiteCipherKeySetter.ByteKey : _sqLiteCipherKeySetter.PassPhraseKey);
                    }
                }

                SQLitePCL.Batteries_V2.Init();
                SQLitePCL.raw.FreezeProvider();
                _sqliteAsyncConnection = new SQLiteAsyncConnection(sqlCConnectionString);

                _sqliteAsyncConnection.ExecuteScalarAsync<string>("PRAGMA cipher_version").GetAwaiter()
                    .GetResult();

                return _sqliteAsyncConnection;
            }
        }
    }
}
