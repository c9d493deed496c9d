/*
 * The one connection that every accessor in this test process shares (the library keeps it in a
 * static field): a passphrase-keyed file in a new temporary directory, opened before any accessor.
 * Test classes run one after another, since they share it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PribeRix.Core.Log;
using PribeRix.DataAccess.SQLite.Connection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PribeRix.DataAccess.Tests
{
    public static class TestDatabase
    {
        public static readonly SQLiteDbFileLocator Locator;
        public static readonly SQLiteCipherKeySetter KeySetter = new SQLiteCipherKeySetter("test passphrase");
        public static readonly TestLogger Logger = new TestLogger();

        static TestDatabase()
        {
            var directory = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "priberix-tests-" + Guid.NewGuid()));
            Locator = new SQLiteDbFileLocator("tests.db3", directory.FullName);
            new SynotroSQLiteConnection(Locator, KeySetter).GetAsyncConnection();
        }
    }

    public class TestLogger : ISynotroLogger
    {
        public readonly List<string> Messages = new List<string>();

        public void Error(string message, Exception exception)
        {
            Messages.Add(message);
        }

        public void Warning(string message)
        {
            Messages.Add(message);
        }
    }
}
