/*
 * Exposes a booking calendar to COM clients by forwarding every call to one inner ComStarter
 * instance and writing entry and exit trace lines around most calls. The host's usual order is to
 * set G2SharedFolderRootDir if needed, then call Init, Login and Open, and afterwards drive the
 * window with Activate, CancelAppointment, the wait-list calls and Close. Init and Open take plain
 * COM-friendly arguments, pack them into InitStruct and OpenStruct, and hand them to inner.Init2
 * and inner.Open2. The shared folder root is the only state kept here, and it reaches the inner
 * starter only through Init.
 */
using CalendarCntl;
using valvivex.lib;
using Microsoft.Win32;
using System;
using System.CodeDom;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;

namespace EBooking {
    /// <summary>
    /// The fixed Guid is the COM class id that registered clients bind to, so changing it breaks
    /// existing registrations. The trace switch is enabled by default through its "1" default value
    /// unless the application configuration overrides it.
    /// </summary>
    [ComVisible(true)]
    [Guid("E61D388E-7653-452A-AFA6-DD325ACA83C2")]
    public class ComStarterAsync
    {
        // prozorovaci interface pro odchytavani komunikace
        private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ComStarterAsync).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ComStarterAsync).ToString(), "1");

        /// <summary>
        /// Stays only in this wrapper until Init copies it into InitStruct, so a value set after
        /// Init does not reach the inner starter.
        /// </summary>
        private string g2SharedFolderRootDir;

        /// <summary>
        /// Created once in the constructor and never replaced; every public member below delegates
        /// to this instance.
        /// </summary>
        ComStarter inner;

        public ComStarterAsync()
        {
            inner = new ComStarter();
            // Trace lines share one layout, "[switch]|+name" on entry and "|-name" on exit,
            // followed by an ISO 8601 round-trip timestamp and the arguments.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EBooking.ComStarter.ComStarter|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// The handle is an opaque object passed through unchanged in both directions; the trace
        /// line only records its ToString text.
        /// </summary>
        public object ComDpHandle
        {
            get
            {
                object res = inner.ComDpHandle;
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(ComStarterAsync)}.getComDpHandle|{DateTime.Now.ToString("o")}|{res}");
                return res;
            }

            set
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(ComStarterAsync)}.setComDpHandle|{DateTime.Now.ToString("o")}|{value}");
                inner.ComDpHandle = value;
            }
        }

        public object ComMsmHandle
        {
            get
            {
                object res = inner.ComMsmHandle;
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(ComStarterAsync)}.getComMsmHandle|{DateTime.Now.ToString("o")}|{res}");
                return res;
            }

            set
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(ComStarterAsync)}.setComMsmHandle|{DateTime.Now.ToString("o")}|{value}");
                inner.ComMsmHandle = value;
            }
        }

        /// <summary>
        /// Null is allowed and means Init leaves InitStruct.G2SharedFolderRootDir unset.
        /// </summary>
        public string G2SharedFolderRootDir
        {
            set
            {
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(ComStarterAsync)}.{nameof(G2SharedFolderRootDir)}|{DateTime.Now.ToString("o")}|{value}");
                this.g2SharedFolderRootDir = value;
            }

            get
            {
                string res = this.g2SharedFolderRootDir;
                Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|{nameof(ComStarterAsync)}.{nameof(G2SharedFolderRootDir)}|{DateTime.Now.ToString("o")}|{res}");
                return res;
            }
        }

        public void Activate()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(Activate)}|{DateTime.Now.ToString("o")}");
            inner.Activate();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(Activate)}|{DateTime.Now.ToString("o")}");
        }

        public void CancelAppointment(string appointmentIdString, [Optional] object user)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(CancelAppointment)}|{DateTime.Now.ToString("o")}|{appointmentIdString}|{user}");
            inner.CancelAppointment(appointmentIdString, user);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(CancelAppointment)}|{DateTime.Now.ToString("o")}|{appointmentIdString}|{user}");
        }


        public void Close()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(Close)}|{DateTime.Now.ToString("o")}");
            inner.Close();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(Close)}|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// DispId fixes the dispatch id at 999 so late-bound callers can invoke this member by
        /// number; the JSON is forwarded without tracing.
        /// </summary>
        [DispId(999)]
        public void DpJson(string json)
        {
            inner.DpJson(json);
        }

        public object GetG2CreatePatientObs()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetG2CreatePatientObs)}|{DateTime.Now.ToString("o")}");
            object res = inner.GetG2CreatePatientObs();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetG2CreatePatientObs)}|{DateTime.Now.ToString("o")}|{res}");
            return res;
        }

        public object GetG2OpenPatientObs()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(GetG2OpenPatientObs)}|{DateTime.Now.ToString("o")}");
            object res = inner.GetG2OpenPatientObs();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(GetG2OpenPatientObs)}|{DateTime.Now.ToString("o")}|{res}");
            return res;
        }


        /// <summary>
        /// Unlike Init and Open, a null datum is forwarded as null rather than replaced by an empty
        /// string, and the call is not traced.
        /// </summary>
        public void GetWaitListForDay(string zamidText, IStream fronta, string datum = null)
        {
            inner.GetWaitListForDay(zamidText, fronta, datum);
        }

        /// <summary>
        /// IntPtr.ToInt32 throws OverflowException in a 64-bit process if the handle value does not
        /// fit in 32 bits.
        /// </summary>
        public int GetWindowHandle()
        {
            return inner.WindowHandle.ToInt32();
        }

        /// <summary>
        /// The COM name ImportDataFromAIS maps to ImportDataFromAIS2 on the inner starter; the
        /// stream is passed through untouched.
        /// </summary>
        public void ImportDataFromAIS(IStream g2Data)
        {
            inner.ImportDataFromAIS2(g2Data);
        }

        /// <summary>
        /// Builds an InitStruct from the COM arguments and hands it to inner.Init2; the product id
        /// list and the single "ebooking" module at version 1 are fixed here and do not come from
        /// the caller.
        /// </summary>
        public void Init(string aisType, string aisUrl, string serverName, string serverPort, [Optional] object serianNum, [Optional] object licenceKey)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(ComStarterAsync)}.{nameof(Init)}|{DateTime.Now.ToString("o")}|{aisType}|{aisUrl}|{serverName}|{serverPort}");

            try
            {
                // Null strings become empty strings, so the inner starter never sees null for
                // these four fields.
                InitStruct initStruct = new InitStruct
                {
                    AisType = aisType ?? string.Empty,
                    AisUrl = aisUrl ?? string.Empty,
                    ServerName = serverName ?? string.Empty,
                    ServerPort = serverPort ?? string.Empty,
                    Products = new[] { "{8FE2C676-72E8-4024-9066-710FE32112E8}", "{CF314AF7-682B-4C77-B164-6FB0080D2726}", "{F449DCDA-0C08-4356-A091-A20C6CB3672E}" },
                    Modules = new IInitModule[]
                    {
                        new InitModule{Module="ebooking",Version=1}
                    }
                };

                // A COM caller that omits an optional argument passes Missing.Value, which is
                // skipped here as well as null; a non-string value, such as a numeric serial, is
                // silently ignored and Serial stays unset.
                if (serianNum != null && !Missing.Value.Equals(serianNum))
                {
                    if (serianNum is string)
                    {
                        initStruct.Serial = serianNum.ToString();
                    }
                }

                if (licenceKey != null && !Missing.Value.Equals(licenceKey))
                {
                    if (licenceKey is string)
                    {
                        initStruct.Key = licenceKey.ToString();
                    }
                }

                // Only set when G2SharedFolderRootDir was assigned before this call.
                if (g2SharedFolderRootDir != null)
                {
                    initStruct.G2SharedFolderRootDir = g2SharedFolderRootDir;
                }

                inner.Init2(initStruct);
            }
            catch (Exception e)
            {
                // Any failure while building the struct or in Init2 goes to
                // ValvivexContainer.FailException with the method name and a stack trace that includes
                // file information; the exit trace below runs only if that call returns.
                ValvivexContainer.FailException(e, "EBooking.ComStarterAsync.Init", new StackTrace(true), null, null);
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EBooking.{nameof(ComStarterAsync)}.{nameof(Init)}|{DateTime.Now.ToString("o")}");
        }

        public void Login(string userId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(Login)}|{DateTime.Now.ToString("o")}|{userId}");
            inner.Login(userId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(Login)}|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Flattens the OpenStruct fields into plain arguments for scripting clients; the optional
        /// strings default to null and are replaced by empty strings below.
        /// </summary>
        public void Open(int userId, int g2CalenId, bool isWorkUnit, int pacId, string activity, string datetime = null, string appointmentId = null, string calendarId = null)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+EBooking.{nameof(ComStarterAsync)}.{nameof(Open)}|{DateTime.Now.ToString("o")}|{userId}|{g2CalenId}|{isWorkUnit}|{pacId}|{activity}|{datetime}|{appointmentId}|{calendarId}");

            try
            {
                OpenStruct openStruct = new OpenStruct
                {
                    Activity = activity ?? string.Empty,
                    AppointmentId = appointmentId ?? string.Empty,
                    CalendarId = calendarId ?? string.Empty,
                    Datetime = datetime ?? string.Empty,
                    G2CalenId = g2CalenId,
                    IsWorkUnit = isWorkUnit,
                    PacId = pacId,
                    UserId = userId
                };

                inner.Open2(openStruct);
                // Open waits for the window handle after Open2, which the Open2 member of this
                // class does not, so GetWindowHandle is meant to be called after Open.
                inner.WaitForWindowHandle();
            }
            catch (Exception e)
            {
                ValvivexContainer.FailException(e, "EBooking.ComStarterAsync.Open", new StackTrace(true), null, null);
            }

            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-EBooking.{nameof(ComStarterAsync)}.{nameof(Open)}|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Passes the caller's struct straight through with no catch, so exceptions go back to the
        /// COM caller as a failed HRESULT.
        /// </summary>
        public void Open2(IOpenStruct spenStruct)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(Open2)}|{DateTime.Now.ToString("o")}");
            inner.Open2(spenStruct);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(Open2)}|{DateTime.Now.ToString("o")}");
        }

        public void WaitListTodayClose(string frontaId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(WaitListTodayClose)}|{DateTime.Now.ToString("o")}");
            inner.WaitListTodayClose(frontaId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(WaitListTodayClose)}|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// The timeout in milliseconds is forwarded unchanged; how it is applied is decided by the
        /// inner starter.
        /// </summary>
        public void WaitListTodayFetch(string frontaId, IStream resultStream, int timeoutMs)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(WaitListTodayFetch)}|{DateTime.Now.ToString("o")}");
            inner.WaitListTodayFetch(frontaId, resultStream, timeoutMs);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(WaitListTodayFetch)}|{DateTime.Now.ToString("o")}");
        }

        public void WaitListTodayOpen(string frontaId, int zamid, int period)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+{nameof(WaitListTodayOpen)}|{DateTime.Now.ToString("o")}");
            inner.WaitListTodayOpen(frontaId, zamid, period);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-{nameof(WaitListTodayOpen)}|{DateTime.Now.ToString("o")}");
        }



    }


}
