// Stand-in for the vendor's MSQL database layer: a PostgreSQL server of the EvroVio cluster, a database addressed by a moniker
// "<database>.<schema>.pg", its schema reader and a connection with the table operations (Query/Set/Get/Update/Delete/Exist/
// NextVFirst) the product calls, all done over Npgsql with parameters.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using NpgsqlTypes;
using valvivex.lib;

namespace MSQL
{
    public class SqlServer
    {
        public SqlServer(string serverName, bool local, IEvroVioConfig config)
        {
            this.ServerName = string.IsNullOrWhiteSpace(serverName) ? "127.0.0.1" : serverName;
            this.Local = local;
            this.Config = config;
        }

        public string ServerName { get; }
        public bool Local { get; }
        public IEvroVioConfig Config { get; }

        // The product's own Npgsql path logs in as the schema's role with the same password; the MSQL path does likewise.
        internal string CreateConnectionString(string database, string schema)
        {
            var b = new NpgsqlConnectionStringBuilder
            {
                Host = ServerName,
                Port = Config != null ? Config.ResolvePostgressPort() : EvroVioConfig.DefaultPostgresPort,
                Database = database,
                Username = schema,
                Password = schema,
                SearchPath = schema + ",public",
                Pooling = true,
                Enlist = false,   // Npgsql 4 enlists by default; under Mono connections opened at start-up stayed in a transaction never committed
            };
            return b.ConnectionString;
        }

        public override string ToString() => "SqlServer:" + ServerName;
    }

    public class SqlDatabase
    {
        private ISchemaReader schema;
        private readonly ISchemaReaderCache schemaReaderCache;

        public SqlDatabase(SqlServer server, string moniker, ISchemaReaderCache schemaReaderCache = null)
        {
            this.Server = server ?? throw new ArgumentNullException(nameof(server));
            this.Moniker = moniker ?? throw new ArgumentNullException(nameof(moniker));
            this.schemaReaderCache = schemaReaderCache;
            var parts = moniker.Split('.');
            this.DatabaseName = parts[0];
            this.SchemaName = parts.Length > 2 ? parts[1] : parts[0];
        }

        public SqlServer Server { get; }
        public string Moniker { get; }
        public string DatabaseName { get; }
        public string SchemaName { get; }

        public string ConnectionString => Server.CreateConnectionString(DatabaseName, SchemaName);

        public ISchemaReader Schema
        {
            get
            {
                if (schema == null)
                {
                    var cfg = Server.Config;
                    string baseDir = cfg?.ResolveEvroVioRootDir();
                    if (schemaReaderCache == null || !schemaReaderCache.TryGetSchemaReader(Moniker, false, baseDir, cfg, out schema) || schema == null)
                    {
                        schema = PgSchemaReader.Load(ConnectionString, SchemaName);
                        schemaReaderCache?.SetSchemaReader(Moniker, false, baseDir, cfg, schema);
                    }
                }
                return schema;
            }
        }

        public override string ToString() => "SqlDatabase:" + Moniker;
    }

    public interface ISchemaReader
    {
        bool ExistsTable(string tableName);
        bool GetIsColumnName(string tableName, string columnName);
        string[] GetPrimaryKey(string tableName);
    }

    public interface ISchemaReaderCache
    {
        bool TryGetSchemaReader(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig, out ISchemaReader schemaReader);
        void SetSchemaReader(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig, ISchemaReader schemaReader);
        void RevokeSchemaReader(string moniker, bool createNew, string baseDir, IEvroVioConfig evroVioConfig);
    }

    internal class PgSchemaReader : ISchemaReader
    {
        private readonly Dictionary<string, HashSet<string>> columns = new Dictionary<string, HashSet<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, List<string>> keys = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> textColumns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        internal static PgSchemaReader Load(string connectionString, string schema)
        {
            var r = new PgSchemaReader();
            using (var con = new NpgsqlConnection(connectionString))
            {
                con.Open();
                using (var cmd = new NpgsqlCommand("SELECT table_name, column_name, data_type FROM information_schema.columns WHERE table_schema=@schema", con))
                {
                    cmd.Parameters.AddWithValue("@schema", schema);
                    using (var rd = cmd.ExecuteReader())
                        while (rd.Read())
                        {
                            r.Columns(rd.GetString(0)).Add(rd.GetString(1));
                            if (rd.GetString(2) == "text" || rd.GetString(2).StartsWith("char")) r.textColumns.Add(rd.GetString(0) + "." + rd.GetString(1));
                        }
                }
                using (var cmd = new NpgsqlCommand(
                    "SELECT kcu.table_name, kcu.column_name FROM information_schema.table_constraints tc JOIN information_schema.key_column_usage kcu " +
                    "ON kcu.constraint_name=tc.constraint_name AND kcu.table_schema=tc.table_schema " +
                    "WHERE tc.constraint_type='PRIMARY KEY' AND tc.table_schema=@schema ORDER BY kcu.table_name, kcu.ordinal_position", con))
                {
                    cmd.Parameters.AddWithValue("@schema", schema);
                    using (var rd = cmd.ExecuteReader())
                        while (rd.Read())
                        {
                            if (!r.keys.TryGetValue(rd.GetString(0), out var k)) r.keys[rd.GetString(0)] = k = new List<string>();
                            k.Add(rd.GetString(1));
                        }
                }
            }
            return r;
        }

        private HashSet<string> Columns(string table)
        {
            if (!columns.TryGetValue(table, out var set)) columns[table] = set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return set;
        }

        private static string Bare(string table) => table.Contains('.') ? table.Substring(table.LastIndexOf('.') + 1) : table;

        public bool ExistsTable(string tableName) => columns.ContainsKey(Bare(tableName));

        public bool GetIsColumnName(string tableName, string columnName) =>
            columns.TryGetValue(Bare(tableName), out var set) && set.Contains(columnName);

        /// <summary>False for a column of another type than text (uuid, boolean, date...), where MSQL's empty value is NULL.</summary>
        internal bool IsTextColumn(string tableName, string columnName) => textColumns.Contains(Bare(tableName) + "." + columnName);

        public string[] GetPrimaryKey(string tableName) =>
            keys.TryGetValue(Bare(tableName), out var k) ? k.ToArray() : new string[0];
    }
}
