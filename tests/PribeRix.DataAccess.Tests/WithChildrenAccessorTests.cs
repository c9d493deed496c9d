/*
 * Tests the SQLite accessor that writes, reads and deletes parents together with their child and
 * grandchild rows. It also checks that the accessor's plain, single-table overrides behave like
 * the simple accessor. xUnit builds a new instance for each test, so the constructor drops and
 * recreates all three tables every time. Separate plain accessors for children and grandchildren
 * read those tables directly, to check what the parent accessor wrote or removed. The transaction
 * test delegates to the generic routine in SimpleAccessorTests.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PribeRix.DataAccess.SQLite;
using Xunit;

namespace PribeRix.DataAccess.Tests
{
    public class WithChildrenAccessorTests
    {
        /// <summary>
        /// All three accessors use the shared logger and locator, so they work on the same database
        /// file.
        /// </summary>
        private readonly SynotroSimpleDataAccessorWithChildrenSQLite<Parent> _parents = new SynotroSimpleDataAccessorWithChildrenSQLite<Parent>(TestDatabase.Logger, TestDatabase.Locator);
        private readonly SynotroSimpleDataAccessorSQLite<Child> _children = new SynotroSimpleDataAccessorSQLite<Child>(TestDatabase.Logger, TestDatabase.Locator);
        private readonly SynotroSimpleDataAccessorSQLite<GrandChild> _grandChildren = new SynotroSimpleDataAccessorSQLite<GrandChild>(TestDatabase.Logger, TestDatabase.Locator);

        public WithChildrenAccessorTests()
        {
            // Constructors can't await, so each drop is waited on synchronously before the next
            // starts.
            _parents.DropAsync(recreate: true).Wait();
            _children.DropAsync(recreate: true).Wait();
            _grandChildren.DropAsync(recreate: true).Wait();
        }

        /// <summary>
        /// An id of 0 leaves the key to the insert; tests that need fixed keys pass them
        /// explicitly.
        /// </summary>
        private static Parent NewParent(long id, string name, params Child[] children)
        {
            return new Parent { Id = id, Name = name, Children = children.ToList() };
        }

        /// <summary>
        /// A plain method call inside a predicate, which can't be read as a column comparison.
        /// UntranslatableFilterIsAppliedInMemory uses it to show that such filters still select the
        /// right parents.
        /// </summary>
        private static bool Named(Parent parent, string name)
        {
            return parent.Name == name;
        }

        [Fact]
        public async Task WritesReadsAndDeletesParentsWithTheirChildren()
        {
            var parent = NewParent(0, "p", new Child { Name = "c1", GrandChildren = new List<GrandChild> { new GrandChild { Name = "g" } } }, new Child { Name = "c2" });
            // With recursive set, the grandchild "g" under "c1" is written as well as both levels
            // of children.
            Assert.True(await _parents.InsertItemsWithChildrenAsync(new[] { parent, NewParent(0, "other", new Child { Name = "o" }) }, recursive: true));

            var flat = await _parents.GetItemWithChildrenAsync(parent.Id);
            Assert.Equal(new[] { "c1", "c2" }, flat.Children.Select(x => x.Name).OrderBy(x => x));
            // A non-recursive read fills only one level: both children come back, but their
            // GrandChildren stay null.
            Assert.All(flat.Children, x => Assert.Null(x.GrandChildren));

            var deep = await _parents.GetItemWithChildrenAsync(x => x.Name == "p", recursive: true);
            Assert.Equal("g", deep.Children.Single(x => x.Name == "c1").GrandChildren.Single().Name);

            deep.Name = "p2";
            // Which child sits at index 0 isn't fixed, so the check below only asks that "changed"
            // is among the names.
            deep.Children[0].Name = "changed";
            Assert.True(await _parents.UpdateItemWithChildrenAsync(deep));
            Assert.Contains("changed", (await _parents.GetItemWithChildrenAsync(x => x.Name == "p2")).Children.Select(x => x.Name));

            // The recursive delete removes "p", both its children and "g". The child "o" of
            // "other" survives, showing the delete is limited to that parent's rows.
            Assert.True(await _parents.DeleteItemWithChildrenAsync(deep, recursive: true));
            Assert.Null(await _parents.GetItemWithChildrenAsync(parent.Id));
            Assert.Equal(new[] { "o" }, (await _children.GetItemsAsync()).Select(x => x.Name));
            Assert.Empty(await _grandChildren.GetItemsAsync());
        }

        [Fact]
        public async Task UntranslatableFilterIsAppliedInMemory()
        {
            // Explicit ids 1 and 2 with insert-or-replace give each parent one child with a known
            // key.
            Assert.True(await _parents.InsertOrReplaceItemsWithChildrenAsync(new[] { NewParent(1, "a", new Child { Id = 1, Name = "a1" }), NewParent(2, "b", new Child { Id = 2, Name = "b1" }) }));

            Assert.Equal("a1", (await _parents.GetItemsWithChildrenAsync(x => Named(x, "a"))).Single().Children.Single().Name);
            // Deleting through the method predicate also removes a's child "a1", leaving only
            // "b1".
            Assert.True(await _parents.DeleteItemsWithChildrenAsync(x => Named(x, "a")));
            Assert.Equal(new[] { "b1" }, (await _children.GetItemsAsync()).Select(x => x.Name));
        }

        [Fact]
        public async Task SavePointRollsBackOnlyTheWorkAfterIt()
        {
            // Each parent is created with no children, so this checks the transaction behaviour
            // through the parent accessor's overrides.
            await SimpleAccessorTests.RollsBackToSavePoint(_parents, x => NewParent(0, x), x => x.Name);
        }

        [Fact]
        public async Task PlainOverridesStoreListUpdateAndDeleteEntities()
        {
            var first = NewParent(0, "first");
            Assert.True(await _parents.InsertItemAsync(first));
            Assert.True(await _parents.InsertItemsAsync(new[] { NewParent(0, "second"), NewParent(0, "third") }));
            Assert.True(await _parents.InsertOrReplaceItemAsync(new Parent { Id = 10, Name = "tenth" }));
            // Same id 10 as above, so this replaces "tenth" and the lookup by 10 returns "ten".
            Assert.True(await _parents.InsertOrReplaceItemsAsync(new[] { new Parent { Id = 10, Name = "ten" } }));

            // && binds tighter than ||, so "ten" is excluded by its id of 10 and "second" matches
            // by name, giving second and third.
            Assert.Equal(new[] { "second", "third" }, (await _parents.GetItemsAsync(x => x.Name.StartsWith("t") && x.Id < 10 || x.Name == "second")).Select(x => x.Name));
            Assert.Equal("ten", (await _parents.GetItemAsync(10)).Name);

            first.Name = "changed";
            Assert.True(await _parents.UpdateItemAsync(first));
            // Updating the same entity again through the batch method must still report success.
            Assert.True(await _parents.UpdateItemsAsync(new[] { first }));
            Assert.Equal(first.Id, (await _parents.GetItemAsync(x => x.Name == "changed")).Id);

            Assert.True(await _parents.DeleteItemAsync(first));
            Assert.Null(await _parents.GetItemAsync(first.Id));
            Assert.Equal($"Couldn't find item with id : {first.Id}", TestDatabase.Logger.Messages.Last());
            // The entity carries only Id 10, so deletion goes by key alone.
            Assert.True(await _parents.DeleteItemsAsync(new[] { new Parent { Id = 10 } }));
            Assert.True(await _parents.DeleteItemsAsync(x => x.Name == "second"));
            Assert.Equal(new[] { "third" }, (await _parents.GetItemsAsync()).Select(x => x.Name));

            Assert.True(await _parents.DropAsync(recreate: true));
            // After a drop with recreate, the table exists again and is empty.
            Assert.Empty(await _parents.GetItemsAsync());
            Assert.True(await _parents.DropAsync(recreate: true));
            Assert.True(await _parents.DropAsync());
        }
    }
}
