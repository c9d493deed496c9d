using System.Linq;
using System.Threading.Tasks;
using PribeRix.DataAccess.SQLite;
using Xunit;

namespace PribeRix.DataAccess.Tests
{
    public class SimpleAccessorTests
    {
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
            var first = new Note { Text = "first" };
            Assert.True(await notes.InsertItemAsync(first));
            Assert.True(await notes.InsertItemsAsync(new[] { new Note { Text = "second" }, new Note { Text = "third" } }));

            Assert.Equal(new[] { "second", "third" }, (await notes.GetItemsAsync(x => x.Text.StartsWith("t") || x.Text == "second")).Select(x => x.Text));
            Assert.Equal("first", (await notes.GetItemAsync(first.Id)).Text);

            first.Text = "changed";
            Assert.True(await notes.UpdateItemAsync(first));
            Assert.Equal("changed", (await notes.GetItemAsync(x => x.Id == first.Id)).Text);

            Assert.True(await notes.DeleteItemAsync(first));
            Assert.Null(await notes.GetItemAsync(first.Id));
            Assert.True(await notes.DeleteItemsAsync(x => x.Text == "second"));
            Assert.Equal(new[] { "third" }, (await notes.GetItemsAsync()).Select(x => x.Text));
        }
    }
}
