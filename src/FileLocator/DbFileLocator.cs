/*
 * Works out where the database file lives by joining a directory with a file name, which is db.db3
 * unless the caller gives another.
 */
using System;
using System.IO;

namespace PribeRix.DataAccess.FileLocator
{
    public class DbFileLocator : IDbFileLocator
    {
        public DbFileLocator(string dbFileName = "db.db3", string path = null)
        {
            // Only null selects the user's personal folder; an empty string is kept as given.
            if (path is null)
                DirectoryPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                DirectoryPath = path;

            DbFileName = dbFileName;
        }

        public string DbFileName { get; }

        public string DirectoryPath { get; }

        /// <summary>
        /// Combined on every read, so a "/data" directory and "db.db3" give "/data/db.db3".
        /// </summary>
        public string FullPath => Path.Combine(DirectoryPath, DbFileName);
    }
}
