/*
 * Stores the items given on the command line in an encrypted file in the given directory (the
 * personal folder when none is given), then prints every stored item:
 *     dotnet run --project example -- <directory> [item ...]
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeRix.Core.Entities;
using PribeRix.Core.Log;
using PribeRix.DataAccess.SQLite;
using PribeRix.DataAccess.SQLite.Connection;
using SQLite;

namespace PribeRix.DataAccess.Example
{
    public class Item : ISynotroEntity
    {
        [PrimaryKey, AutoIncrement] public long Id { get; set; }
        public string Name { get; set; }
    }

    public class ConsoleLogger : ISynotroLogger
    {
        public void Error(string message, Exception exception)
        {
            Console.Error.WriteLine($"Error: {message}");
        }

        public void Warning(string message)
        {
            Console.Error.WriteLine($"Warning: {message}");
        }
    }

    public static class Program
    {
        public static async Task Main(string[] args)
        {
            new SQLiteCipherKeySetter("example passphrase").RegisterToSynotroIoC();
            var items = new SynotroSimpleDataAccessorSQLite<Item>(new ConsoleLogger(), new SQLiteDbFileLocator("db.db3", args.FirstOrDefault()));

            var names = args.Length > 1 ? args.Skip(1) : new[] { "first item", "second item" };
            await items.InsertItemsAsync(names.Select(x => new Item { Name = x }).ToList());

            foreach (var item in await items.GetItemsAsync())
            {
                Console.WriteLine($"{item.Id}: {item.Name}");
            }
        }
    }
}
