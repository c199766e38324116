/*
 * Static checks for whether a DoktorSrv component is installed or running. IsDoktorProxyService
 * looks for a COM AppID registered with a LocalService value, and IsDoktorSrvRunning looks for a
 * running process named doktorproxy; both public methods catch every exception and then report
 * false. A further private check walks the COM Running Object Table for an entry named
 * "doktorsrv". Entry traces use the Debug switch but print the interface switch's name.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices.ComTypes;

namespace valvivex.servermanager.g2server
{
  public static class DoktorSrvMonitor
  {
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DoktorSrvMonitor).Name.ToLowerInvariant()
      , "Protokoluje rozhranni " + typeof(DoktorSrvMonitor).ToString(), "1");
    private static BooleanSwitch ssIntfDebug = new BooleanSwitch(typeof(DoktorSrvMonitor).Name.ToLowerInvariant() + "Debug"
      , "Protokoluje Debug rozhranni " + typeof(DoktorSrvMonitor).ToString(), "0");

    public static bool IsDoktorProxyService()
    {
      Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+{1}|{2}"
        , ssIntf.DisplayName, "IsDoktorProxyService", DateTime.Now.ToString("o")));

      bool bret = false;
      try {
        // A missing key yields null and the result stays false; a non-empty LocalService string
        // marks the AppID as one run by a Windows service.
        using (RegistryKey key = Registry.ClassesRoot.OpenSubKey(@"AppID\{C6F764F2-B3B9-11D3-A549-444553540000}")) {
          if (key != null) {
            // A value of another type, such as a number, becomes null through "as" and counts as
            // not set.
            string val = key.GetValue("LocalService") as string;
            if (!string.IsNullOrWhiteSpace(val))
              bret = true;
          }
        }
      }
      catch (Exception ex) {
        // Failures such as denied registry access are only traced, and false is returned.
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}.EX|{2}|{3}"
        , ssIntf.DisplayName, "IsDoktorProxyService", DateTime.Now.ToString("o"), ex));
      }

      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}"
        , ssIntf.DisplayName, "IsDoktorProxyService", DateTime.Now.ToString("o"), bret));
      return bret;
    }

    public static bool IsDoktorSrvRunning()
    {
      Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+{1}|{2}"
        , ssIntf.DisplayName, "IsDoktorSrvRunning", DateTime.Now.ToString("o")));
      bool bret = false;

      try {
        bret = IsDoktorSrvRunningUsingProcess();
      } catch (ObjectDisposedException ex) {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}.DISPOSED|{2}|{3}"
       , ssIntf.DisplayName, "IsDoktorSrvRunning", DateTime.Now.ToString("o"), ex.Message));
      } catch (Exception ex) {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}.EX|{2}|{3}"
       , ssIntf.DisplayName, "IsDoktorSrvRunning", DateTime.Now.ToString("o"), ex));
      }

      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}"
       , ssIntf.DisplayName, "IsDoktorSrvRunning", DateTime.Now.ToString("o"), bret));
      return bret;
    }

    private static bool IsDoktorSrvRunningUsingProcess()
    {
      Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|+{1}|{2}"
       , ssIntf.DisplayName, "IsDoktorSrvRunningUsingProcess", DateTime.Now.ToString("o")));

      // The name is given without ".exe"; no matching process gives an empty array and so false.
      var processes = Process.GetProcessesByName("doktorproxy");
      var ret = processes != null && processes.Length != 0;

      Trace.WriteLineIf(ssIntfDebug.Enabled, string.Format("[{0}]|-{1}|{2}|{3}"
       , ssIntf.DisplayName, "IsDoktorSrvRunningUsingProcess", DateTime.Now.ToString("o"), ret));

      return ret;
    }
    private static bool IsDoktorSrvRunningUsingRot()
    {
      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}"
        , ssIntf.DisplayName, "IsDoktorSrvRunningUsingRot", DateTime.Now.ToString("o")));
      bool bret = false;

      IRunningObjectTable runningObjectTable = null;
      GetRunningObjectTable(0, out runningObjectTable);
      if (runningObjectTable != null) {
        IEnumMoniker enumerator = null;
        runningObjectTable.EnumRunning(out enumerator);
        if (enumerator != null) {
          enumerator.Reset();
          IntPtr fetched;
          fetched = new IntPtr();
          IMoniker[] moniker = new IMoniker[1];
          // Next returns 0 (S_OK) while it fetches an item; with one item per call the
          // fetched-count pointer may be zero.
          while (enumerator.Next(1, moniker, fetched) == 0) {
            IBindCtx bindCtx;
            // A fresh bind context is created for each moniker, and a moniker is skipped when none
            // is returned.
            CreateBindCtx(0, out bindCtx);
            if (bindCtx != null) {
              string displayName;
              moniker[0].GetDisplayName(bindCtx, null, out displayName);
              Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|displayName|{1}|{2}"
                 , ssIntf.DisplayName, DateTime.Now.ToString("o"), displayName));
              // Exact, case-sensitive comparison; the first match stops the loop.
              if ("doktorsrv".Equals(displayName)) {
                bret = true;
                break;
              }
            } 
          }
        }
      }//if

      Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}"
        , ssIntf.DisplayName, "IsDoktorSrvRunningUsingRot", DateTime.Now.ToString("o"), bret));
      return bret;
    }

    /// <summary>
    /// The HRESULT is discarded here, so a failure shows only as a null table.
    /// </summary>
    [DllImport("ole32.dll")] private static extern void GetRunningObjectTable(int reserved, out IRunningObjectTable prot);
    [DllImport("ole32.dll")] static extern int CreateBindCtx(uint reserved, out IBindCtx ppbc);
  }
}
