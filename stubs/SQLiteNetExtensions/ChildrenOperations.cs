/*
 * Stand-in for the SQLiteNetExtensions package, which the registry does not serve: reads, writes
 * and deletes an element together with the children of its [OneToMany] lists, linked by the
 * children's [ForeignKey] property. Non-recursive calls reach the children; recursive ones the whole
 * tree below.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SQLiteNetExtensions.Extensions
{
    public static class ReadOperations
    {
        public static T GetWithChildren<T>(this SQLiteConnection conn, object pk, bool recursive = false) where T : new()
        {
            return WithChildren(conn, conn.Find<T>(pk), recursive);
        }

        public static T GetWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter, bool recursive = false) where T : new()
        {
            return WithChildren(conn, conn.Find(filter), recursive);
        }

        public static List<T> GetAllWithChildren<T>(this SQLiteConnection conn, Expression<Func<T, bool>> filter = null, bool recursive = false) where T : new()
        {
            var query = conn.Table<T>();
            var elements = (filter == null ? query : query.Where(filter)).ToList();
            foreach (var element in elements)
            {
                conn.GetChildren(element, recursive);
            }

            return elements;
        }

        /// <summary>
        /// Fills each [OneToMany] list of the element with its children, and theirs when recursive.
        /// </summary>
        public static void GetChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            foreach (var relation in Relations(conn, element.GetType()))
            {
                var children = (IList)Activator.CreateInstance(relation.List.PropertyType);
                foreach (var child in QueryChildren(conn, element, relation))
                {
                    if (recursive)
                        conn.GetChildren(child, true);
                    children.Add(child);
                }

                relation.List.SetValue(element, children);
            }
        }

        private static T WithChildren<T>(SQLiteConnection conn, T element, bool recursive)
        {
            if (element != null)
                conn.GetChildren(element, recursive);
            return element;
        }

        /// <summary>
        /// Only [OneToMany] lists are followed, and recursive reaches every one of them;
        /// SQLiteNetExtensions also handles other relationship kinds and, when recursive, follows
        /// only relationships whose attributes ask for cascading.
        /// </summary>
        internal static IEnumerable<(PropertyInfo List, TableMapping ChildMapping, TableMapping.Column ForeignKey)> Relations(SQLiteConnection conn, Type type)
        {
            foreach (var property in type.GetProperties().Where(x => x.IsDefined(typeof(OneToManyAttribute), true)))
            {
                var childType = property.PropertyType.GetGenericArguments()[0];
                var foreignKey = childType.GetProperties()
                    .First(x => x.GetCustomAttribute<ForeignKeyAttribute>()?.ForeignType.IsAssignableFrom(type) ?? false);
                var childMapping = conn.GetMapping(childType);
                yield return (property, childMapping, childMapping.FindColumnWithPropertyName(foreignKey.Name));
            }
        }

        internal static List<object> QueryChildren(SQLiteConnection conn, object element, (PropertyInfo List, TableMapping ChildMapping, TableMapping.Column ForeignKey) relation)
        {
            var key = conn.GetMapping(element.GetType()).PK.GetValue(element);
            return conn.Query(relation.ChildMapping,
                $"SELECT * FROM \"{relation.ChildMapping.TableName}\" WHERE \"{relation.ForeignKey.Name}\" = ?", key);
        }
    }

    public static class WriteOperations
    {
        public static void InsertWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            // Without recursive this still inserts the direct children; SQLiteNetExtensions then
            // inserts only the element and updates the links of children already stored.
            WriteWithChildren(conn, element, x => conn.Insert(x), recursive, true);
        }

        public static void InsertOrReplaceWithChildren(this SQLiteConnection conn, object element, bool recursive = false)
        {
            WriteWithChildren(conn, element, x => conn.InsertOrReplace(x), recursive, true);
        }

        public static void InsertAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            foreach (var element in elements)
            {
                conn.InsertWithChildren(element, recursive);
            }
        }

        public static void InsertOrReplaceAllWithChildren(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            foreach (var element in elements)
            {
                conn.InsertOrReplaceWithChildren(element, recursive);
            }
        }

        /// <summary>
        /// Updates the element and writes its children, linked to it.
        /// </summary>
        public static void UpdateWithChildren(this SQLiteConnection conn, object element)
        {
            conn.Update(element);
            foreach (var child in LinkChildren(conn, element))
            {
                conn.InsertOrReplace(child);
            }
        }

        /// <summary>
        /// Deletes the element and the children stored under it, and the whole tree below when recursive.
        /// </summary>
        public static void Delete(this SQLiteConnection conn, object element, bool recursive)
        {
            // Children are deleted even when recursive is false, whereas the SQLiteNetExtensions
            // Delete removes only the element in that case.
            DeleteWithChildren(conn, element, recursive, true);
        }

        public static void DeleteAll(this SQLiteConnection conn, IEnumerable elements, bool recursive = false)
        {
            foreach (var element in elements)
            {
                conn.Delete(element, recursive);
            }
        }

        private static void WriteWithChildren(SQLiteConnection conn, object element, Func<object, int> write, bool recursive, bool withChildren)
        {
            write(element);
            if (!withChildren)
                return;

            foreach (var child in LinkChildren(conn, element))
            {
                WriteWithChildren(conn, child, write, recursive, recursive);
            }
        }

        private static void DeleteWithChildren(SQLiteConnection conn, object element, bool recursive, bool withChildren)
        {
            if (withChildren)
            {
                foreach (var relation in ReadOperations.Relations(conn, element.GetType()))
                {
                    foreach (var child in ReadOperations.QueryChildren(conn, element, relation))
                    {
                        DeleteWithChildren(conn, child, recursive, recursive);
                    }
                }
            }

            conn.Delete(element);
        }

        /// <summary>
        /// The children in the element's [OneToMany] lists, each with its foreign key set to the element's key.
        /// </summary>
        private static IEnumerable<object> LinkChildren(SQLiteConnection conn, object element)
        {
            var key = conn.GetMapping(element.GetType()).PK.GetValue(element);
            foreach (var relation in ReadOperations.Relations(conn, element.GetType()))
            {
                foreach (var child in (IEnumerable)relation.List.GetValue(element) ?? new object[0])
                {
                    relation.ForeignKey.SetValue(child, key);
                    yield return child;
                }
            }
        }
    }
}
