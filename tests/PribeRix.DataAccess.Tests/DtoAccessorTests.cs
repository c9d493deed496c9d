/*
 * Runs SynotroDataAccessSQLite over Thing, ThingDto and IThing: writes and reads with filters on
 * IThing, a transaction with a save point, and filters that sqlite-net cannot turn into SQL.
 */
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using PribeRix.Core;
using PribeRix.DataAccess.SQLite;
using Xunit;

namespace PribeRix.DataAccess.Tests
{
    public class DtoAccessorTests
    {
        private readonly SynotroDataAccessSQLite<Thing, ThingDto, IThing, long> _things = new SynotroDataAccessSQLite<Thing, ThingDto, IThing, long>(TestDatabase.Logger, Synotro.IoC);

        public DtoAccessorTests()
        {
            // xUnit builds a new instance for each test, so every test starts on a dropped and
            // recreated table; Wait is used because a constructor cannot await.
            _things.DropAsync(recreate: true).Wait();
        }

        private static bool IsB(IThing thing)
        {
            return thing.Name == "b";
        }

        [Fact]
        public async Task StoresEntitiesThroughTheirDtoAndFiltersOnTheInterface()
        {
            Assert.True(await _things.InsertItemsAsync(new[] { new Thing { Id = 1, Name = "a", Count = 1 }, new Thing { Id = 2, Name = "b", Count = 2 } }));
            Assert.True(await _things.InsertItemAsync(new Thing { Id = 3, Name = "b", Count = 3 }));

            // Count > 2 leaves out Id 2 of the two rows named b; IsType checks the exact type, so
            // the row must come back as Thing and not as ThingDto.
            var found = Assert.Single(await _things.GetItemsAsync(x => x.Name == "b" && x.Count > 2));
            Assert.IsType<Thing>(found);
            Assert.Equal(3, found.Id);

            found.Count = 30;
            Assert.True(await _things.UpdateItemAsync(found));
            Assert.Equal(30, (await _things.GetItemAsync(3)).Count);

            Assert.True(await _things.DeleteItemsAsync(x => x.Name == "b"));
            // The cast picks the filter overload over the list one, since null fits both; the
            // accessor answers false.
            Assert.False(await _things.DeleteItemsAsync((Expression<Func<IThing, bool>>)null));
            Assert.Equal("a", Assert.Single(await _things.GetItemsAsync()).Name);
            Assert.Null(await _things.GetItemAsync(3));
            // A read that finds nothing must return null without logging, so the logger's message
            // count is compared before and after.
            var logged = TestDatabase.Logger.Messages.Count;
            Assert.Null(await _things.GetItemAsync(x => x.Name == "b"));
            Assert.Equal(logged, TestDatabase.Logger.Messages.Count);
            Assert.False(await _things.UpdateItemAsync(found));

            Assert.True(await _things.DropAsync(recreate: true));
            Assert.True(await _things.DropAsync());
        }

        [Fact]
        public async Task SavePointRollsBackOnlyTheWorkAfterIt()
        {
            Assert.True((await _things.BeginTransactionAsync()).DidInitiate);
            // A second begin inside an open transaction reports false, and the single commit below
            // still ends the transaction, since a second commit then fails.
            Assert.False((await _things.BeginTransactionAsync()).DidInitiate);
            Assert.True(await _things.InsertItemsAsync(new[] { new Thing { Id = 1, Name = "kept" } }));
            var savePoint = await _things.SaveTransactionPointAsync();
            Assert.True(savePoint.Success);
            Assert.True(await _things.InsertOrReplaceItemsAsync(new[] { new Thing { Id = 2, Name = "undone" } }));
            Assert.True(await _things.RollBackTransactionAsync(savePoint.savePoint));
            Assert.True(await _things.CommitTransactionAsync());
            Assert.False(await _things.CommitTransactionAsync());

            await _things.BeginTransactionAsync();
            Assert.True(await _things.DeleteItemsAsync(x => x.Id > 0));
            // With no save point the rollback undoes everything since the begin above, so the
            // delete is gone and only the row named kept remains.
            Assert.True(await _things.RollBackTransactionAsync());
            Assert.Equal("kept", Assert.Single(await _things.GetItemsAsync()).Name);
        }

        [Fact]
        public async Task UntranslatableFilterIsAppliedInMemory()
        {
            Assert.True(await _things.InsertOrReplaceItemsAsync(new[] { new Thing { Id = 1, Name = "a" }, new Thing { Id = 2, Name = "b" } }));

            // IsB is a method call, so the filter cannot be turned into SQL and the accessor has
            // to apply it in memory.
            Assert.Equal(2, Assert.Single(await _things.GetItemsAsync(x => IsB(x))).Id);
            Assert.Equal(2, (await _things.GetItemAsync(x => IsB(x))).Id);
            Assert.True(await _things.DeleteItemsAsync(x => IsB(x)));
            Assert.Equal(1, Assert.Single(await _things.GetItemsAsync()).Id);
        }
    }
}
