/*
 * Checks FullPath as the directory joined with the file name: the personal folder and db.db3 when
 * no arguments are given, and the bare file name when the directory is empty.
 */
using System;
using System.IO;
using PribeRix.DataAccess.FileLocator;
using PribeRix.DataAccess.SQLite.Connection;
using Xunit;

namespace PribeRix.DataAccess.Tests
{
    public class FileLocatorTests
    {
        [Fact]
        public void FullPathJoinsTheDirectoryAndTheFileName()
        {
            var personal = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Assert.Equal(Path.Combine(personal, "db.db3"), new SQLiteDbFileLocator().FullPath);
            Assert.Equal(Path.Combine("/data", "app.db3"), new DbFileLocator("app.db3", "/data").FullPath);
            Assert.Equal("app.db3", new SQLiteDbFileLocator("app.db3", "").FullPath);
        }
    }
}
