// Stand-in for the part of Dapper.Contrib this product calls: [Table]/[Key]/[ExplicitKey]/[Computed] and Get/GetAll/Insert/
// Update on a connection. Columns are the public read/write properties of simple type; [Computed] ones are never written.
// The key is the [ExplicitKey] or [Key] property, else the property named "id". Queries go through Dapper with parameters.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Dapper;

namespace Dapper.Contrib.Extensions
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TableAttribute : Attribute
    {
        public TableAttribute(string tableName) { Name = tableName; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class KeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ExplicitKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property)]
    public class ComputedAttribute : Attribute { }

    public static class SqlMapperExtensions
    {
        private class TypeMap
        {
            public string Table;
            public PropertyInfo[] Keys;
            public PropertyInfo[] Written;
        }

        private static readonly ConcurrentDictionary<Type, TypeMap> maps = new ConcurrentDictionary<Type, TypeMap>();

        private static TypeMap Map(Type t) => maps.GetOrAdd(t, type =>
        {
            var props = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.CanWrite && p.GetIndexParameters().Length == 0 && IsSimple(p.PropertyType)).ToArray();
            var keys = props.Where(p => p.IsDefined(typeof(ExplicitKeyAttribute)) || p.IsDefined(typeof(KeyAttribute))).ToArray();
            if (keys.Length == 0) keys = props.Where(p => string.Equals(p.Name, "id", StringComparison.OrdinalIgnoreCase)).ToArray();
            return new TypeMap
            {
                Table = type.GetCustomAttribute<TableAttribute>()?.Name ?? type.Name + "s",
                Keys = keys,
                Written = props.Where(p => !p.IsDefined(typeof(ComputedAttribute))).ToArray(),
            };
        });

        private static bool IsSimple(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(Guid) ||
                   t == typeof(DateTime) || t == typeof(DateTimeOffset) || t == typeof(TimeSpan) || t == typeof(byte[]);
        }

        private static PropertyInfo SingleKey(TypeMap m, Type t)
        {
            if (m.Keys.Length != 1) throw new InvalidOperationException(t.Name + " needs exactly one key property for Get.");
            return m.Keys[0];
        }

        public static T Get<T>(this IDbConnection connection, dynamic id, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var m = Map(typeof(T));
            var key = SingleKey(m, typeof(T));
            var p = new DynamicParameters();
            p.Add("@id", (object)id);
            return connection.Query<T>("SELECT * FROM " + m.Table + " WHERE " + key.Name + " = @id", p, transaction,
                commandTimeout: commandTimeout).FirstOrDefault();
        }

        public static IEnumerable<T> GetAll<T>(this IDbConnection connection, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            return connection.Query<T>("SELECT * FROM " + Map(typeof(T)).Table, null, transaction, commandTimeout: commandTimeout);
        }

        /// <summary>Inserts the object; a [Key] left at its default value is left to the database. Returns the rows written.</summary>
        public static long Insert<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var m = Map(typeof(T));
            var cols = m.Written.Where(p => !(p.IsDefined(typeof(KeyAttribute)) && IsDefault(p.GetValue(entity)))).ToArray();
            var sql = "INSERT INTO " + m.Table + " (" + string.Join(",", cols.Select(c => c.Name)) + ") VALUES (" +
                      string.Join(",", cols.Select(c => "@" + c.Name)) + ")";
            return connection.Execute(sql, Parameters(entity, cols), transaction, commandTimeout);
        }

        /// <summary>Updates the row with the object's key; true where a row was changed.</summary>
        public static bool Update<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null, int? commandTimeout = null) where T : class
        {
            var m = Map(typeof(T));
            if (m.Keys.Length == 0) throw new InvalidOperationException(typeof(T).Name + " has no key property for Update.");
            var set = m.Written.Where(p => !m.Keys.Contains(p)).ToArray();
            var sql = "UPDATE " + m.Table + " SET " + string.Join(",", set.Select(c => c.Name + " = @" + c.Name)) +
                      " WHERE " + string.Join(" AND ", m.Keys.Select(k => k.Name + " = @" + k.Name));
            return connection.Execute(sql, Parameters(entity, set.Concat(m.Keys)), transaction, commandTimeout) > 0;
        }

        private static DynamicParameters Parameters(object entity, IEnumerable<PropertyInfo> props)
        {
            var p = new DynamicParameters();
            foreach (var prop in props)
            {
                var v = prop.GetValue(entity);
                p.Add("@" + prop.Name, v is Enum ? v.ToString() : v);
            }
            return p;
        }

        private static bool IsDefault(object v) =>
            v == null || (v.GetType().IsValueType && v.Equals(Activator.CreateInstance(v.GetType())));
    }
}
