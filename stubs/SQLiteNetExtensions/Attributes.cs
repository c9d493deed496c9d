/*
 * Stand-in for the attributes of the SQLiteNetExtensions package, which the registry does not
 * serve: a one-to-many list and the child's foreign key to its parent.
 */
using System;
using SQLite;

namespace SQLiteNetExtensions.Attributes
{
    /// <summary>
    /// Marks a List&lt;TChild&gt; property that holds the rows of TChild whose foreign key is this
    /// element's primary key. sqlite-net does not map it to a column.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class OneToManyAttribute : IgnoreAttribute
    {
    }

    /// <summary>
    /// Marks the child's property that holds the primary key of its parent of the given type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class ForeignKeyAttribute : Attribute
    {
        public ForeignKeyAttribute(Type foreignType)
        {
            ForeignType = foreignType;
        }

        public Type ForeignType { get; }
    }
}
