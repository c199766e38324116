/*
 * Opens one PostgreSQL connection from the server configuration in the constructor, keeps it for
 * the object's lifetime and releases it in Dispose. The constructor and Dispose share two static
 * counters on EvroVioPostgresConnectionHelper: ConnectionCount goes up only after a successful
 * Open and down once on the first Dispose, while ConnectionNumber gives each instance a sequence
 * number for trace output. Both data methods run on that same open connection, so they must be
 * called after construction and before Dispose: one lists databases with their shared descriptions
 * used as manifests, the other rewrites one database's description.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Collections.Generic;
using altetro;
using valvivex.lib;

namespace valvivex.servermanager
{
  public class EvroVioPostgresMainDbConnection : IEvroVioPostgresMainDbConnection, IDisposable
  {
    /// <summary>
    /// Interface tracing is on by default ("1"); the Debug switch below is off by default ("0") and
    /// gates the entry, exit and before-open traces.
    /// </summary>
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(EvroVioPostgresMainDbConnection).Name.ToLowerInvariant()
      , "Protokoluje rozhranni " + typeof(EvroVioPostgresMainDbConnection).ToString(), "1");
    private static BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(EvroVioPostgresMainDbConnection).Name.ToLowerInvariant() + "Debug"
      , "Protokoluje Debug rozhranni " + typeof(EvroVioPostgresMainDbConnection).ToString(), "0");


    private IDbConnection con;
    private int connectionNumber;
    private bool disposed;
    private IEvroVioConfig serverConfig;

    public EvroVioPostgresMainDbConnection(IEvroVioConfig2 serverConfig)
    {
      Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+{1}|{2}|{3}"
               , ssIntfDebug.DisplayName, "EvroVioPostgresMainDbConnection", DateTime.Now.ToString("o"), serverConfig));
      try {
        this.serverConfig = serverConfig;

        var connStr = EvroVioPostgresConnectionHelper.CreateConnectionString(serverConfig, null);
        con = EvroVioPostgresConnectionHelper.CreateConn(connStr);

        Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|{1}|{2}|{3}|{4}|{5}|{6}|{7}"
               , ssIntfDebug.DisplayName, "EvroVioPostgresMainDbConnection.beforeOpen", DateTime.Now.ToString("o"), con
               , EvroVioPostgresConnectionHelper.ConnectionNumber
               , EvroVioPostgresConnectionHelper.ConnectionCount
               , serverConfig == null ? null : (object)serverConfig.ResolvePostgressPort()
               , serverConfig == null ? null : serverConfig.GetPostgresSuperUserName()
               ));

      con.Open();
      // The counters are incremented only after Open succeeds, so a failed open never changes
      // ConnectionCount. Interlocked keeps them consistent when several instances are created on
      // different threads.
      var c = System.Threading.Interlocked.Increment(ref EvroVioPostgresConnectionHelper.ConnectionCount);
      connectionNumber = System.Threading.Interlocked.Increment(ref EvroVioPostgresConnectionHelper.ConnectionNumber);
        Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-{1}|{2}|{3}|{4}|{5}"
               , ssIntfDebug.DisplayName, "EvroVioPostgresMainDbConnection", DateTime.Now.ToString("o"), con
               , connectionNumber, c));
      } catch(Exception e) {
        // If construction fails before the counter step, connectionNumber is still 0 in this
        // trace.
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}.EX|{2}|{3}|{4}|{5}"
               , ssIntf.DisplayName, "EvroVioPostgresMainDbConnection", DateTime.Now.ToString("o"), con
               , connectionNumber, e));
        // con is null when creating the connection itself threw; otherwise the half-built
        // connection is disposed before the rethrow, because no caller ever gets this instance to
        // dispose it.
        if (con != null) {
          con.Dispose();
        }
        throw;
      }
    }


    #region IDisposable Members
    public void Dispose()
    {
      Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+{1}|{2}|{3}"
               , ssIntfDebug.DisplayName, "Dispose", DateTime.Now.ToString("o"), disposed));

      var c = EvroVioPostgresConnectionHelper.ConnectionCount;
      // The disposed flag makes repeated Dispose calls harmless: the connection is disposed and
      // ConnectionCount decremented at most once per instance; later calls only trace the current
      // count read above.
      if (!disposed) {
        con.Dispose();
        disposed = true;
        c = System.Threading.Interlocked.Decrement(ref EvroVioPostgresConnectionHelper.ConnectionCount);
      }
        Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-{1}|{2}|{3}|{4}|{5}"
               , ssIntfDebug.DisplayName, "Dispose", DateTime.Now.ToString("o"), disposed, connectionNumber, c));
    }
    #endregion IDisposable Members


    public IEnumerable<DatabaseAisInfoDb> GetDatabaseAisInfosByDbnameFromCon(string dbName)
    {
      var daisiQueue = new Queue<DatabaseAisInfoDb>();

      using (IDbCommand cmd = con.CreateCommand()) {
        // A null, empty or whitespace name lists every database whose name is "ais" followed by a
        // fixed number of characters (each "_" in LIKE matches any single character); otherwise
        // only the exact name is matched through a bound parameter.
        if (string.IsNullOrWhiteSpace(dbName)) {
          cmd.CommandText = @"SELECT pg_database.datname, pg_shdescription.description FROM pg_database LEFT OUTER JOIN pg_shdescription ON pg_shdescription.objoid=pg_database.oid WHERE pg_database.datname LIKE 'ais________________________________'";
        } else {
          cmd.CommandText = @"SELECT pg_database.datname, pg_shdescription.description FROM pg_database LEFT OUTER JOIN pg_shdescription ON pg_shdescription.objoid=pg_database.oid WHERE pg_database.datname=@dbname";
          var par = cmd.CreateParameter();
          par.ParameterName = "@dbname";
          par.Value = dbName;
          cmd.Parameters.Add(par);
        }

        // All rows are copied into the queue before returning, so the reader and command are
        // closed by the time the caller enumerates, and the result never depends on the connection
        // staying open.
        using (IDataReader reader = cmd.ExecuteReader()) {

          while (reader.Read()) {
            string aisDbManifest;

            string databaseName = reader.GetString(0);
            Guid dbid = DatabaseAisInfoHelper.DbName2DbId(databaseName);

            // A database with no shared description still yields an entry, with the empty manifest
            // "<aisDb/>" in place of the description.
            if (reader.IsDBNull(1)) {
              aisDbManifest = "<aisDb/>";
            } else {
              aisDbManifest = reader.GetString(1);
            }

            var daisi = new DatabaseAisInfoDb(databaseName, aisDbManifest);
            daisiQueue.Enqueue(daisi);
          }//while
        }
      }
      return daisiQueue;
    }

    public void UpdateManifest(string dbName, string comment)
    {
      using (IDbCommand cmd = con.CreateCommand()) {
        // Both values are written into the statement text: double quotes in the name are doubled
        // inside the quoted identifier and single quotes in the comment are doubled inside the
        // literal, so a comment "it's" becomes 'it''s'. A null value becomes an empty string in
        // the text.
        cmd.CommandText = string.Format("COMMENT ON DATABASE \"{0}\" IS '{1}';", dbName?.Replace("\"", "\"\""), comment?.Replace("'", "''"));
        cmd.ExecuteNonQuery();
      }
    }
  }
}
