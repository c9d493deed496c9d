/*
 * Runs the SQLite simple data accessor against the shared test database, covering a round trip on
 * a Note table and a transaction scenario. EmptyNotes drops and recreates the table before each
 * test, so rows from earlier tests never leak in. RollsBackToSavePoint is generic over the entity,
 * needing only a factory and a text selector, and WithChildrenAccessorTests reuses it with a
 * parent accessor.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using PribeRix.Core.Entities;
using PribeRix.DataAccess.SQLite;
using Xunit;

namespace PribeRix.DataAccess.Tests
{
    public class SimpleAccessorTests
    {
        /// <summary>
        /// Builds an accessor on the shared logger and locator. Dropping with recreate leaves an
        /// empty table, so the tests don't depend on the order they run in.
        /// </summary>
        private static async Task<SynotroSimpleDataAccessorSQLite<Note>> EmptyNotes()
        {
            var notes = new SynotroSimpleDataAccessorSQLite<Note>(TestDatabase.Logger, TestDatabase.Locator);
            await notes.DropAsync(recreate: true);
            return notes;
        }

        [Fact]
        public async Task StoresListsUpdatesAndDeletesEntities()
        {
            var notes = await EmptyNotes();
            // Later lookups by first.Id rely on the insert having assigned its key.
            var first = new Note { Text = "first" };
            Assert.True(await notes.InsertItemAsync(first));
            Assert.True(await notes.InsertItemsAsync(new[] { new Note { Text = "second" }, new Note { Text = "third" } }));

            // "third" matches the prefix and "second" the equality, while "first" matches neither,
            // so the result shows the expression filters rows. The expected order is insertion
            // order.
            Assert.Equal(new[] { "second", "third" }, (await notes.GetItemsAsync(x => x.Text.StartsWith("t") || x.Text == "second")).Select(x => x.Text));
            Assert.Equal("first", (await notes.GetItemAsync(first.Id)).Text);

            first.Text = "changed";
            Assert.True(await notes.UpdateItemAsync(first));
            Assert.Equal("changed", (await notes.GetItemAsync(x => x.Id == first.Id)).Text);

            Assert.True(await notes.DeleteItemAsync(first));
            Assert.Null(await notes.GetItemAsync(first.Id));
            // A missed id lookup returns null and logs this message; the test reads the last entry
            // the shared logger recorded.
            Assert.Equal($"Couldn't find item with id : {first.Id}", TestDatabase.Logger.Messages.Last());
            Assert.True(await notes.DeleteItemsAsync(x => x.Text == "second"));
            Assert.Equal(new[] { "third" }, (await notes.GetItemsAsync()).Select(x => x.Text));

            // Dropping twice in a row must still succeed, and the last drop leaves no table
            // behind.
            Assert.True(await notes.DropAsync(recreate: true));
            Assert.True(await notes.DropAsync(recreate: true));
            Assert.True(await notes.DropAsync());
        }

        [Fact]
        public async Task SavePointRollsBackOnlyTheWorkAfterIt()
        {
            await RollsBackToSavePoint(await EmptyNotes(), x => new Note { Text = x }, x => x.Text);
        }

        /// <summary>
        /// Begin, write, save point, write, roll back to the point, commit; then a whole transaction rolled back.
        /// </summary>
        internal static async Task RollsBackToSavePoint<TEntity>(SynotroSimpleDataAccessorSQLite<TEntity, long> accessor, Func<string, TEntity> create, Func<TEntity, string> text)
            where TEntity : class, ISynotroEntity<long>, new()
        {
            Assert.True((await accessor.BeginTransactionAsync()).transactionBeginResult);
            // A second begin while a transaction is open reports false instead of nesting.
            Assert.False((await accessor.BeginTransactionAsync()).transactionBeginResult);
            Assert.True(await accessor.InsertItemsAsync(new[] { create("kept") }));
            var savePoint = await accessor.SaveTransactionPointAsync();
            Assert.True(savePoint.transactionBeginResult);
            Assert.True(await accessor.InsertOrReplaceItemsAsync(new[] { create("undone") }));
            // Only the "undone" row is undone, and the transaction stays open, so the first commit
            // succeeds and the second finds nothing to commit.
            Assert.True(await accessor.RollBackTransactionAsync(savePoint.transactionSavePoint));
            Assert.True(await accessor.CommitTransactionAsync());
            Assert.False(await accessor.CommitTransactionAsync());

            await accessor.BeginTransactionAsync();
            // Everything is deleted, then the whole transaction is rolled back. Only "kept"
            // remains, which shows the commit persisted it and the save point dropped "undone".
            Assert.True(await accessor.DeleteItemsAsync(await accessor.GetItemsAsync()));
            Assert.True(await accessor.RollBackTransactionAsync());
            Assert.Equal(new[] { "kept" }, (await accessor.GetItemsAsync()).Select(text));
        }
    }
}
