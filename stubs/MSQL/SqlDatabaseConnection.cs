// Stand-in for the vendor's MSQL.SqlDatabaseConnection: one open Npgsql connection to a practice database and the table
// operations the product calls. Values always travel as parameters; table and column names come from the product's code.
// NULL comes back as DBNull.Value, as the callers test it; an empty value written to a column that is not text is NULL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Npgsql;
using NpgsqlTypes;

namespace MSQL
{
    public class SqlDatabaseConnection : IDisposable
    {
        private readonly NpgsqlConnection connection;

        public SqlDatabaseConnection(SqlServer server, string moniker, string sessionId = null, ISchemaReaderCache schemaReaderCache = null)
            : this(new SqlDatabase(server, moniker, schemaReaderCache))
        {
            this.SessionId = sessionId;
        }

        public SqlDatabaseConnection(SqlDatabase database)
        {
            this.Database = database ?? throw new ArgumentNullException(nameof(database));
            this.connection = new NpgsqlConnection(database.ConnectionString);
            this.connection.Open();
        }

        public SqlDatabase Database { get; }
        public string SessionId { get; }
        public IDbConnection Connection => connection;

        public void Dispose()
        {
            connection.Dispose();
        }

        /// <summary>Runs a statement; parameters are described as "@name:Type" (Guid, string, Date, DateTime, Boolean...).</summary>
        public object[,] Query(string sql, string[] parameters, params object[] values)
        {
            using (var cmd = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; parameters != null && i < parameters.Length; i++)
                {
                    var spec = parameters[i].Split(':');
                    var p = new NpgsqlParameter(spec[0], ToDb(values[i]));
                    if (spec.Length > 1 && TryMapType(spec[1], out var t)) p.NpgsqlDbType = t;
                    cmd.Parameters.Add(p);
                }
                return Read(cmd);
            }
        }

        /// <summary>Inserts the row, or updates it where a row with the same primary key exists.</summary>
        public int Set(string table, string[] columns, params object[] values)
        {
            values = EmptyAsNull(table, columns, values);
            var key = Database.Schema.GetPrimaryKey(table).Where(k => columns.Contains(k, StringComparer.OrdinalIgnoreCase)).ToArray();
            var sql = new StringBuilder();
            sql.Append("INSERT INTO ").Append(table).Append(" (").Append(string.Join(",", columns)).Append(") VALUES (")
               .Append(string.Join(",", columns.Select((c, i) => "@p" + i))).Append(")");
            if (key.Length > 0)
            {
                var rest = columns.Where(c => !key.Contains(c, StringComparer.OrdinalIgnoreCase)).ToArray();
                sql.Append(" ON CONFLICT (").Append(string.Join(",", key)).Append(")");
                sql.Append(rest.Length == 0 ? " DO NOTHING" : " DO UPDATE SET " + string.Join(",", rest.Select(c => c + "=EXCLUDED." + c)));
            }
            using (var cmd = Command(sql.ToString(), values))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Updates the row whose first column equals the first value with the other values.</summary>
        public int Update(string table, string[] columns, params object[] values)
        {
            values = EmptyAsNull(table, columns, values);
            var sql = "UPDATE " + table + " SET " + string.Join(",", columns.Skip(1).Select((c, i) => c + "=@p" + (i + 1))) +
                      " WHERE " + columns[0] + "=@p0";
            using (var cmd = Command(sql, values))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>Deletes the rows matching all given column values.</summary>
        public int Delete(string table, string[] columns, params object[] values)
        {
            using (var cmd = Command("DELETE FROM " + table + Where(columns, values, columns), values))
                return cmd.ExecuteNonQuery();
        }

        public bool Exist(string table, string[] columns, params object[] values)
        {
            using (var cmd = Command("SELECT 1 FROM " + table + Where(columns, values, columns) + " LIMIT 1", values))
                return Read(cmd).GetLength(0) > 0;
        }

        /// <summary>Reads the row whose first column equals values[0] into values; false where there is none.</summary>
        public bool Get(string table, string[] columns, ref object[] values)
        {
            using (var cmd = Command("SELECT " + string.Join(",", columns) + " FROM " + table + " WHERE " + columns[0] + "=@p0 LIMIT 1",
                                     new[] { values[0] }))
            {
                var res = Read(cmd);
                if (res.GetLength(0) == 0) return false;
                for (int i = 0; i < columns.Length; i++) values[i] = res[0, i];
                return true;
            }
        }

        /// <summary>Reads at most max rows in the order of the first column, filtered on the index columns (or, without an index,
        /// on the columns whose value is given).</summary>
        public object[,] NextVFirst(string table, string[] columns, object[] values, long max, string[] index = null)
        {
            var filter = index ?? columns.Where((c, i) => values[i] != null).ToArray();
            var sql = "SELECT " + string.Join(",", columns) + " FROM " + table + Where(columns, values, filter) +
                      " ORDER BY " + columns[0] + " LIMIT " + max;
            using (var cmd = Command(sql, values))
                return Read(cmd);
        }

        private static string Where(string[] columns, object[] values, string[] filter)
        {
            var parts = new List<string>();
            for (int i = 0; i < columns.Length; i++)
            {
                if (!filter.Contains(columns[i], StringComparer.OrdinalIgnoreCase)) continue;
                parts.Add(values[i] == null ? columns[i] + " IS NULL" : columns[i] + "=@p" + i);
            }
            return parts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", parts);
        }

        private object[] EmptyAsNull(string table, string[] columns, object[] values)
        {
            var schema = Database.Schema as PgSchemaReader;
            return values.Select((v, i) => "".Equals(v) && schema != null && i < columns.Length && !schema.IsTextColumn(table, columns[i]) ? null : v).ToArray();
        }

        private NpgsqlCommand Command(string sql, object[] values)
        {
            var cmd = new NpgsqlCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
                if (sql.Contains("@p" + i))
                    cmd.Parameters.Add(values[i] is string
                        ? new NpgsqlParameter("@p" + i, NpgsqlDbType.Unknown) { Value = values[i] }   // text of a uuid/bool/date column: typed by the column
                        : new NpgsqlParameter("@p" + i, ToDb(values[i])));
            return cmd;
        }

        private static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is Enum) return v.ToString();
            return v;
        }

        private static bool TryMapType(string name, out NpgsqlDbType t)
        {
            switch (name.ToLowerInvariant())
            {
                case "guid": t = NpgsqlDbType.Uuid; return true;
                case "string": t = NpgsqlDbType.Text; return true;
                case "date": t = NpgsqlDbType.Date; return true;
                case "datetime": t = NpgsqlDbType.Timestamp; return true;
                case "boolean": case "bool": t = NpgsqlDbType.Boolean; return true;
                case "int": case "int32": t = NpgsqlDbType.Integer; return true;
                case "long": case "int64": t = NpgsqlDbType.Bigint; return true;
                default: t = default(NpgsqlDbType); return false;
            }
        }

        private static object[,] Read(NpgsqlCommand cmd)
        {
            var rows = new List<object[]>();
            int width = 0;
            using (var rd = cmd.ExecuteReader())
            {
                width = rd.FieldCount;
                while (rd.Read())
                {
                    var row = new object[width];
                    rd.GetValues(row);
                    for (int i = 0; i < width; i++) row[i] = FromArray(row[i]);
                    rows.Add(row);
                }
            }
            var res = new object[rows.Count, width];
            for (int r = 0; r < rows.Count; r++)
                for (int c = 0; c < width; c++) res[r, c] = rows[r][c];
            return res;
        }

        /// <summary>Arrays as the callers read them: an empty one as "{}", an array of rows as PostgreSQL's text of it, any other as string[].</summary>
        private static object FromArray(object v)
        {
            if (!(v is Array a) || v is byte[]) return v;
            if (a.Length == 0) return "{}";
            if (a.GetValue(0) is object[])
                return "{" + string.Join(",", a.Cast<object[]>().Select(r => Quote("(" + string.Join(",", r.Select(f => f == null || f is DBNull ? "" : Quote(f.ToString()))) + ")"))) + "}";
            return a.Cast<object>().Select(x => x?.ToString()).ToArray();
        }

        private static string Quote(string s) => "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
    }
}
