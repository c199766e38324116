// Stand-in for the vendor's valvivex.servermanager.EvroVioPostgresConnectionHelper: the connection to the EvroVio PostgreSQL
// cluster (port and super-user from the EvroVio configuration, password from AppSetting PostgresPassword) and its counters.
using System.Configuration;
using System.Data;
using Npgsql;
using valvivex.lib;

namespace valvivex.servermanager
{
    public static class EvroVioPostgresConnectionHelper
    {
        public static int ConnectionNumber;
        public static int ConnectionCount;

        /// <summary>Connection string for the database dbName, or for the cluster's maintenance database where it is null.</summary>
        public static string CreateConnectionString(IEvroVioConfig serverConfig, string dbName)
        {
            string user = serverConfig.GetPostgresSuperUserName();
            string password = ConfigurationManager.AppSettings["PostgresPassword"];
            var b = new NpgsqlConnectionStringBuilder
            {
                Host = "127.0.0.1",
                Port = serverConfig.ResolvePostgressPort(),
                Database = string.IsNullOrWhiteSpace(dbName) ? "postgres" : dbName,
                Username = user,
                Password = string.IsNullOrEmpty(password) ? user : password,
            };
            return b.ConnectionString;
        }

        public static IDbConnection CreateConn(string connectionString)
        {
            return new NpgsqlConnection(connectionString);
        }
    }
}
