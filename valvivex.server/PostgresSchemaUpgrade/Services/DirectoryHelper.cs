/*
 * Builds file-system paths under one installation root and reports the PostgreSQL versions
 * involved in a schema upgrade. The root comes either from the caller or, through the
 * parameterless constructor, from IEvroVioConfig2 resolved out of a fresh ValvivexContainer. Every
 * path method then combines fixed subdirectory names with that stored root. The cluster version is
 * read from the PG_VERSION file in the data directory, and that value picks which bin subfolder
 * GetPostgresBinPath returns. GetPgCtlExeVersion instead reads the version of the registered
 * Windows service's executable from the registry. All methods write entry and exit trace lines
 * through one BooleanSwitch.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace PostgresSchemaUpgrade.Services
{
  using valvivex.lib;
  using altetro;
  using Microsoft.Win32;

  public class DirectoryHelper
  {
    #region Constants

    /// <summary>
    /// Compared verbatim against the first line of PG_VERSION; a cluster reporting "10", or one
    /// with no PG_VERSION file at all, maps to the pgsql10 binaries.
    /// </summary>
    private const string POSTGRES_10 = "10";

    /// <summary>
    /// Matches a "9.1" cluster, whose binaries sit in the plain pgsql folder rather than a
    /// versioned one.
    /// </summary>
    private const string POSTGRES_91 = "9.1";

    /// <summary>
    /// Relative to the root and written with a backslash, so root C:\R gives C:\R\data\pgsql.
    /// </summary>
    private const string POSTGRES_DATA_SUBDIR = "data\\pgsql";

    #endregion

    #region Constructors

    /// <summary>
    /// Resolves the root once at construction; later path calls reuse the stored value rather than
    /// asking the configuration again.
    /// </summary>
    public DirectoryHelper()
      : this(GetEvroVioRootPath())
    {
    }

    public DirectoryHelper(string evroviopath)
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled,
        string.Format("[{0}]|+DirectoryHelper|{1}|{2}"
          , DirectoryHelper.ssIntf.DisplayName
          , DateTime.Now.ToString("o")
          , evroviopath));
      this.evroviopath = evroviopath;
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled,
        string.Format("[{0}]|+DirectoryHelper|{1}|{2}"
          , DirectoryHelper.ssIntf.DisplayName
          , DateTime.Now.ToString("o")
          , evroviopath));
    }

    #endregion

    #region Public Properties

    /// <summary>
    /// Also forms the last segment of the registry key read by GetPgCtlExeVersion, so changing it
    /// changes which service is inspected.
    /// </summary>
    public const string VALVIVEX_POSTGRES_SERVICE_NAME = "valvivex.postgres";

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns the root exactly as passed in or resolved, with no normalization.
    /// </summary>
    public string GetEvrovioRootDir()
    {
      return this.evroviopath;
    }

    /// <summary>
    /// Získání verze aktuálního database cluster
    /// </summary>
    /// <returns></returns>
    public string GetDatabaseClusterVersion()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetDatabaseClusterVersion|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      // Stays null when PG_VERSION is missing or empty, and GetPostgresBinPath treats that null
      // like version 10.
      string version = null;
      string pgVersionPath = Path.Combine(this.GetPostgresDataPath(), "PG_VERSION");
      if (System.IO.File.Exists(pgVersionPath))
      {
        // ReadAllLines drops line terminators, so a file containing "9.1" and a newline yields
        // exactly "9.1"; other whitespace on the line is kept and would match neither version
        // constant.
        string[] versionLines = System.IO.File.ReadAllLines(pgVersionPath);
        if (versionLines.Length > 0)
        {
          version = versionLines[0];
        }
      }
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetDatabaseClusterVersion|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), version));
      return version;
    }

    public string GetLogFileName(string logFileName)
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetLogFileName|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), logFileName));
      string logsDir = this.GetLogsDir();
      string retVal = Path.Combine(logsDir, logFileName);
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetLogFileName|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), retVal));
      return retVal;
    }

    public string GetLogsDir()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetLogsDir|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      string retVal = Path.Combine(this.evroviopath, "logs");
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetLogsDir|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), retVal));
      return retVal;
    }

    public string GetPgCtlExeVersion()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetPgCtlExeVersion|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      // Stays null unless every step succeeds: the key exists, the command line contains "
      // runservice ", the executable path is non-empty and its version info can be read.
      string version = null;
      try
      {
        // Opened read-only under HKEY_LOCAL_MACHINE; when the service key is absent OpenSubKey
        // returns null and the method returns null.
        string regKeyServiceName = "System\\CurrentControlSet\\Services\\" + VALVIVEX_POSTGRES_SERVICE_NAME;
        using (RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regKeyServiceName, false))
        {
          if (regKey != null)
          {
            Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled,
              string.Format("[{0}]|regKey open|{1}|{2}"
                , DirectoryHelper.ssIntf.DisplayName
                , DateTime.Now.ToString("o")
                , regKeyServiceName
                )
              );
            // ImagePath holds the service's full command line; if it is absent or not a string,
            // the null ends up in the catch block and the result stays null.
            string serviceCommandLine = regKey.GetValue("ImagePath", null) as string;
            Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled,
              string.Format("[{0}]|serviceCommandLine|{1}|{2}"
                , DirectoryHelper.ssIntf.DisplayName
                , DateTime.Now.ToString("o")
                , serviceCommandLine)
              );
            // Everything before " runservice " is taken as the executable; the surrounding spaces
            // mean the word must stand alone in the command line.
            int offset = serviceCommandLine.IndexOf(" runservice ");
            if (offset != -1)
            {
              // Example: "\"C:/R/bin/pgsql10/bin/pg_ctl.exe\" runservice -N x" becomes
              // C:\R\bin\pgsql10\bin\pg_ctl.exe after quotes are stripped, slashes turned into
              // backslashes and spaces trimmed.
              string serviceExePath = serviceCommandLine.Substring(0, offset).Replace("\"", "").Replace("/", "\\").Trim();
              Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled,
                string.Format("[{0}]|serviceExePath|{1}|{2}"
                  , DirectoryHelper.ssIntf.DisplayName
                  , DateTime.Now.ToString("o")
                  , serviceExePath)
                );
              if (String.IsNullOrEmpty(serviceExePath) == false)
              {
                // Throws FileNotFoundException when the path does not exist, which also lands in
                // the catch and yields null.
                FileVersionInfo serviceExeVersionInfo = FileVersionInfo.GetVersionInfo(serviceExePath);
                if (serviceExeVersionInfo != null)
                {
                  Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled,
                    string.Format("[{0}]|serviceExeVersionInfo|{1}|{2}"
                      , DirectoryHelper.ssIntf.DisplayName
                      , DateTime.Now.ToString("o")
                      , serviceExeVersionInfo)
                    );
                  // Formats the product version in the same textual form as the PG_VERSION
                  // constants: 10.0 becomes "10" and 9.1 becomes "9.1".
                  if (serviceExeVersionInfo.ProductMinorPart == 0)
                  {
                    version = string.Format("{0}", serviceExeVersionInfo.ProductMajorPart);
                  }
                  else
                  {
                    version = string.Format("{0}.{1}", serviceExeVersionInfo.ProductMajorPart, serviceExeVersionInfo.ProductMinorPart);
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception exEx)
      {
        // Every exception is swallowed after tracing, so callers only ever see a null version and
        // must handle that case.
        Trace.WriteLine(exEx.ToString());
        Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetPgCtlExeVersion.EX|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), version));
      }
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetPgCtlExeVersion|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), version));
      return version;
    }

    public string GetPostgresBinPath(string exeName)
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetLogFileName|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), exeName));
      // The data directory's PG_VERSION, not the registered service, decides which binary folder
      // is used.
      string dbVersion = this.GetDatabaseClusterVersion();
      string directoryPartFormat;
      switch (dbVersion)
      {
        case POSTGRES_91:
          directoryPartFormat = "pgsql";
          break;

        case POSTGRES_10:
        case null:
          directoryPartFormat = "pgsql10";
          break;

        default:
          // Any other version, for example "9.6", stops here with InvalidOperationException
          // instead of returning a path.
          throw new InvalidOperationException(string.Format("Nepodporovaná verze databázového clusteru. VERZE:{0}", dbVersion)
            );
      }
      // Example: root C:\R, version "9.1" and exeName "pg_dump.exe" give
      // C:\R\bin\pgsql\bin\pg_dump.exe.
      string pgPgCtlExePath = Path.Combine(Path.Combine(Path.Combine(Path.Combine(this.evroviopath, "bin"), directoryPartFormat), "bin"), exeName);
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetLogFileName|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), pgPgCtlExePath));
      return pgPgCtlExePath;
    }

    public string GetPostgresDataPath()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetPostgresDataPath|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      string postgresDataPath = Path.Combine(this.evroviopath, DirectoryHelper.POSTGRES_DATA_SUBDIR);
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetPostgresDataPath|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), postgresDataPath));
      return postgresDataPath;
    }

    public string GetPostgresPostmasterPid()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetPostgresPostmasterPid|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      string postgresDataPath = this.GetPostgresDataPath();
      // Only builds the path to postmaster.pid inside the data directory; it does not check
      // whether the file exists.
      string retVal = Path.Combine(postgresDataPath, "postmaster.pid");
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetPostgresPostmasterPid|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), retVal));
      return retVal;
    }

    public string GetTempDir()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetTempDir|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      // Built from the root alone, like the logs path, for example C:\R\temp.
      string tempDir = Path.Combine(this.evroviopath, "temp");
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetTempDir|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), tempDir));
      return tempDir;
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Static because the parameterless constructor needs it before the instance exists; each call
    /// creates a new container and resolves the configuration from it.
    /// </summary>
    private static string GetEvroVioRootPath()
    {
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|+GetEvroVioRootPath|{1}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o")));
      ValvivexContainer valvivexContainer = new ValvivexContainer();
      IEvroVioConfig2 serverConfig = valvivexContainer.Resolve<IEvroVioConfig2>();
      string retVal = serverConfig.ResolveEvroVioRootDir();
      Trace.WriteLineIf(DirectoryHelper.ssIntf.Enabled, string.Format("[{0}]|-GetEvroVioRootPath|{1}|{2}", DirectoryHelper.ssIntf.DisplayName, DateTime.Now.ToString("o"), retVal));
      return retVal;
    }

    #endregion

    #region Instance Fields

    /// <summary>
    /// Set only in the constructor and never changed afterwards, so every returned path shares this
    /// root.
    /// </summary>
    private string evroviopath;

    #endregion

    /// <summary>
    /// Trace switch named "directoryhelper"; its default value "1" leaves tracing on unless the
    /// application configuration sets it otherwise.
    /// </summary>
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DirectoryHelper).Name.ToLowerInvariant()
          , string.Concat("Protokoluje rozhranni ", typeof(DirectoryHelper).ToString())
          , "1"
          );
  }
}
