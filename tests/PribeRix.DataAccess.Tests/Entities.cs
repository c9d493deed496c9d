/*
 * The entity types that the tests store.
 */
using System.Collections.Generic;
using PribeRix.Core.Entities;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace PribeRix.DataAccess.Tests
{
    public class Note : ISynotroEntity
    {
        [PrimaryKey, AutoIncrement] public long Id { get; set; }
        public string Text { get; set; }
    }

    public class Parent : ISynotroEntity
    {
        [PrimaryKey, AutoIncrement] public long Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Children are linked through Child.ParentId, the property whose [ForeignKey] names
        /// Parent; the list itself gets no column.
        /// </summary>
        [OneToMany] public List<Child> Children { get; set; }
    }

    public class Child : ISynotroEntity
    {
        [PrimaryKey, AutoIncrement] public long Id { get; set; }
        [ForeignKey(typeof(Parent))] public long ParentId { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A third level, so recursive calls have rows below the direct children to reach.
        /// </summary>
        [OneToMany] public List<GrandChild> GrandChildren { get; set; }
    }

    public class GrandChild : ISynotroEntity
    {
        [PrimaryKey, AutoIncrement] public long Id { get; set; }
        [ForeignKey(typeof(Child))] public long ChildId { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// The common interface of the DTO accessor: GetNewDTOFromEntity copies Id, from
    /// ISynotroEntity&lt;long&gt;, along with Name and Count.
    /// </summary>
    public interface IThing : ISynotroEntity<long>
    {
        string Name { get; set; }
        int Count { get; set; }
    }

    public class Thing : IThing
    {
        /// <summary>
        /// Virtual so ThingDto can re-declare the key with [PrimaryKey]; Thing itself carries no
        /// sqlite-net attributes.
        /// </summary>
        public virtual long Id { get; set; }
        public string Name { get; set; }
        public int Count { get; set; }
    }

    public class ThingDto : Thing, ISynotroEntityDto<Thing, long>
    {
        [PrimaryKey] public override long Id { get; set; }

        public Thing ToEntity()
        {
            // Builds a plain Thing rather than returning the DTO, which is the type
            // DtoAccessorTests checks with IsType<Thing>.
            return new Thing { Id = Id, Name = Name, Count = Count };
        }
    }
}
