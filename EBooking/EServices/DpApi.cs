/*
 * Wraps a connector object that is reached only late-bound, forwarding each call to the member of
 * the same name through Type.InvokeMember, so no compiled interface to the connector is needed.
 * The traced wrappers act on the ComDpConnector stored by the constructor, write a "+" line before
 * and a "-" line after the call through one shared BooleanSwitch, and return the connector's
 * result unchanged; these are the get_ methods, the Init properties and the instance overloads
 * without a dpConnector argument. The overloads that take an explicit dpConnector make the raw
 * call without tracing. Output values come back through ParameterModifier flags that mark argument
 * slots as by reference; the updated slots are read out of the argument array after the call.
 * Asynchronous calls hand out a cookie string that PopAsyncResult and CancelAsync take, and JSON
 * pushed in through SetOnDpJson is republished to subscribers of JsonObserver.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices.ComTypes;
using System.Reactive.Subjects;

namespace EBooking.EServices
{
  /// <summary>
  /// Implements IDpConnector purely by reflection, so a misspelled member name or wrong argument
  /// count fails only at run time, as an exception thrown from InvokeMember.
  /// </summary>
  public class DpApi : IDpConnector
  {
    /// <summary>
    /// Set once in the constructor and never null afterwards; it is the target of every traced
    /// wrapper, whereas the overloads with a dpConnector parameter call whatever object they are
    /// given.
    /// </summary>
    public readonly object ComDpConnector; // COM rozhraní

    /// <summary>
    /// Informace o Dp
    /// </summary>
    public int InitDone
    {
      // Reads the connector member with an empty argument array; the (int) cast unboxes, so a null
      // or non-int result throws instead of being converted.
      get 
      {
        // The trace line has the form "[dpapi]|+InitDone|<round-trip timestamp>|", and the
        // matching exit line uses "-" and appends the returned value, so entry and exit pairs can
        // be matched in the log.
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format($"[{ssIntf.DisplayName}]|+InitDone|{DateTime.Now.ToString("o")}|"));
        var result = ComDpConnector
                        .GetType()
                        .InvokeMember("InitDone",
                            getBindingFlags(ComDpConnector),
                            null,
                            ComDpConnector,
                            new object[] { });
        var returnedAsInt = (int)result;
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format($"[{ssIntf.DisplayName}]|-InitDone|{DateTime.Now.ToString("o")}|{returnedAsInt}"));
        return returnedAsInt;
      }
    }


    /// <summary>
    /// Same pattern as InitDone: a parameterless member read, unboxed to int and traced on entry
    /// and exit.
    /// </summary>
    public int InitHostShutdown
    {
      get 
      {
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format($"[{ssIntf.DisplayName}]|+InitHostShutdown|{DateTime.Now.ToString("o")}|"));
        var result = ComDpConnector
                        .GetType()
                        .InvokeMember("InitHostShutdown",
                            getBindingFlags(ComDpConnector),
                            null,
                            ComDpConnector,
                            new object[] { });
        var returnedAsInt = (int)result;
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format($"[{ssIntf.DisplayName}]|-InitHostShutdown|{DateTime.Now.ToString("o")}|{returnedAsInt}"));
        return returnedAsInt;
      }
    }

    /// <summary>
    /// Same pattern as InitDone, reading the InitSetHostAPI member of the stored connector.
    /// </summary>
    public int InitSetHostAPI
    {
      get
      {
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format($"[{ssIntf.DisplayName}]|+InitSetHostAPI|{DateTime.Now.ToString("o")}|"));
        var result = ComDpConnector
                        .GetType()
                        .InvokeMember("InitSetHostAPI",
                            getBindingFlags(ComDpConnector),
                            null,
                            ComDpConnector,
                            new object[] { });
        var returnedAsInt = (int)result;
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format($"[{ssIntf.DisplayName}]|-InitSetHostAPI|{DateTime.Now.ToString("o")}|{returnedAsInt}"));
        return returnedAsInt;
      }
    }

    /// <summary>
    /// A plain Subject keeps no history, so a subscriber receives only the JSON pushed after it
    /// subscribed; nothing is replayed to late subscribers.
    /// </summary>
    private Subject<string> jsonObserver = new Subject<string>();
    /// <summary>
    /// Exposed only as IObservable so callers can subscribe but not push; SetOnDpJson is the only
    /// place that feeds it.
    /// </summary>
    public IObservable<string> JsonObserver
    {
      get
      {
        return jsonObserver;
      }
    }

    /// <summary>
    /// Obalí předaný COM konektor
    /// </summary>
    /// <param name="dpConnector">COM konektor</param>
    public DpApi(Object dpConnector)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format($"[{ssIntf.DisplayName}]|+DpApi|{DateTime.Now.ToString("o")}|"));

      // The null check runs before the assignment, which is what guarantees ComDpConnector is
      // never null for the wrappers below.
      if (dpConnector == null)
        throw new ArgumentNullException("dpConnector", "Parametr dpConnector required");

      ComDpConnector = dpConnector;
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format($"[{ssIntf.DisplayName}]|-DpApi|{DateTime.Now.ToString("o")}"));
    }
    /// <summary>
    /// Untraced raw call on the given object. Convert.ToBoolean accepts a boolean or a numeric
    /// result, so a COM return of 1 becomes true and 0 becomes false.
    /// </summary>
    public bool CancelAsync(object dpConnector, string asyncCookie)
    {
      object[] argsMember = new object[1];
      argsMember[0] = asyncCookie;
      return Convert.ToBoolean(dpConnector.GetType().InvokeMember("CancelAsync", getBindingFlags(dpConnector), null, dpConnector, argsMember));
    }
    /// <summary>
    /// Untraced raw call; the listener is passed by value, and the returned int is the value that
    /// EventListenerRevoke later takes.
    /// </summary>
    public int EventListenerRegister(object dpConnector, object listener)
    {
      object[] argsMember = new object[1];
      argsMember[0] = listener;
      return (int)dpConnector.GetType().InvokeMember("EventListenerRegister", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }
    /// <summary>
    /// The (bool) cast unboxes, so the connector must return a boxed bool here; unlike CancelAsync,
    /// a numeric result throws InvalidCastException.
    /// </summary>
    public bool EventListenerRevoke(object dpConnector, int cookie)
    {
      object[] argsMember = new object[1];
      argsMember[0] = cookie;
      return (bool)dpConnector.GetType().InvokeMember("EventListenerRevoke", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }

    /// <summary>
    /// Traced wrapper that cancels by cookie on the stored connector; the cookie is written into
    /// the entry trace line.
    /// </summary>
    public bool get_CancelAsync(string asyncCookie)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_CancelAsync|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), asyncCookie));

      var result = CancelAsync(ComDpConnector, asyncCookie);

      Trace.WriteLineIf(ssIntf.Enabled == true,
       String.Format("[{0}]|-get_CancelAsync|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Traced wrapper; the listener object itself is not logged, only the int the connector returns
    /// for it.
    /// </summary>
    public int get_EventListenerRegister(object listener)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
      String.Format("[{0}]|+get_EventListenerRegister|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

      var result = EventListenerRegister(ComDpConnector, listener);

      Trace.WriteLineIf(ssIntf.Enabled == true,
       String.Format("[{0}]|-get_EventListenerRegister|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));

      return result;
    }

    /// <summary>
    /// The parameter named listener is the int returned by get_EventListenerRegister, not the
    /// listener object.
    /// </summary>
    public bool get_EventListenerRevoke(int listener)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_EventListenerRevoke|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), listener));

      var result = EventListenerRevoke(ComDpConnector, listener);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_EventListenerRevoke|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));

      return result;
    }

    /// <summary>
    /// Passes six positional arguments through the InvokeMember overload that takes modifiers,
    /// culture and named parameters; the single ParameterModifier has no flag set, so every
    /// argument goes by value.
    /// </summary>
    public int get_InitSetDbPath(string binaryPath, string globalFixPath, string globalVariablePath, string localPath, string dllName, int ver)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_InitSetDbPath|{1}|{2}|{3}|{4}|{5}|{6}|{7}", ssIntf.DisplayName,
            DateTime.Now.ToString("o")
            , binaryPath, globalFixPath, globalVariablePath, localPath, dllName, ver));

      // Slot order must match the connector's parameter order, because InvokeMember binds by
      // position only when no named parameters are given.
      var argsMember = new object[6] { binaryPath, globalFixPath, globalVariablePath, localPath, dllName, ver };
      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector
                        .GetType()
                        .InvokeMember("InitSetDbPath",
                                    getBindingFlags(ComDpConnector),
                                    null,
                                    ComDpConnector,
                                    argsMember,
                                    pma,
                                    null,
                                    null);
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_InitSetDbPath|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Single by-value int argument; the result is unboxed to int and traced.
    /// </summary>
    public int get_InitSetFlags(int flags)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_InitSetFlags|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), flags));
      var argsMember = new object[1] { flags };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("InitSetFlags", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_InitSetFlags|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Two by-value strings; both the key and the value appear in the entry trace.
    /// </summary>
    public int get_InitSetHostinformation(string key, string value)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_InitSetHostinformation|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), key, value));

      var argsMember = new object[2] { key, value };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("InitSetHostinformation", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_InitSetHostinformation|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// A string followed by an int, both passed by value, in this order.
    /// </summary>
    public int get_InitSetObjectstateFlags(string objectName, int flags)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_InitSetObjectstateFlags|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), objectName, flags));
      var argsMember = new object[2] { objectName, flags };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);

      ParameterModifier[] pma = { pm0 };

      var result = (int)ComDpConnector.GetType().InvokeMember("InitSetObjectstateFlags", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_InitSetObjectstateFlags|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Single by-value string; the result is unboxed to int and traced.
    /// </summary>
    public int get_InitSetSupportedHostactionObjects(string objectName)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_InitSetSupportedHostactionObjects|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), objectName));

      var argsMember = new object[1] { objectName };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("InitSetSupportedHostactionObjects", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_InitSetSupportedHostactionObjects|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Parameterless read unboxed with (bool), so a numeric result from the connector throws
    /// instead of converting.
    /// </summary>
    public bool get_IsVitaXConnected()
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
      String.Format("[{0}]|+get_IsVitaXConnected|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
      var result = ComDpConnector.GetType().InvokeMember("IsVitaXConnected", getBindingFlags(ComDpConnector), null, ComDpConnector, new object[] { });
      var returnedAsBool = (bool)result;
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_IsVitaXConnected|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), returnedAsBool));
      return returnedAsBool;
    }

    /// <summary>
    /// Traced wrapper around PopAsyncResult on the stored connector; the exit line logs the return
    /// value together with both out values, so the JSON result ends up in the trace.
    /// </summary>
    public int get_PopAsyncResult(string asyncCookie, out int callResult, out string jsonResult, IStream xml)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_PopAsyncResult|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), asyncCookie));
      var result = PopAsyncResult(ComDpConnector, asyncCookie, out callResult, out jsonResult, xml);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_PopAsyncResult|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result, callResult, jsonResult));
      return result;
    }

    /// <summary>
    /// The entry trace writes "***" in place of loginJson, so the login JSON never reaches the log,
    /// while vitaxPath is logged as given.
    /// </summary>
    public int get_StartVitaX(string vitaxPath, string loginJson)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
          String.Format("[{0}]|+get_StartVitaX|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), vitaxPath, "***"));

      // Both arguments go by value; the connector receives the real loginJson even though the
      // trace masks it.
      var argsMember = new object[2] { vitaxPath, loginJson };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("StartVitaX", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StartVitaX|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Traced wrapper around the untraced StateBeginObjectState overload, which passes the four
    /// values by value in the order shown.
    /// </summary>
    public int get_StateBeginObjectState(string objectName, String objectId, String stateName, int actionId)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateBeginObjectState|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o")
            , objectName, objectId, stateName, actionId));

      var result = StateBeginObjectState(ComDpConnector, objectName, objectId, stateName, actionId);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateBeginObjectState|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Repeats the logic of StateCallCustomfunctionAsync(object, ...) on the stored connector, but
    /// its entry trace carries no arguments and its exit trace omits the cookie.
    /// </summary>
    public int get_StateCallCustomfunctionAsync(string plugin, string function, string paramJson, out string asyncCookie)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateCallCustomfunctionAsync|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
      // Slot 3 starts as an empty string only to give the by-reference parameter a string to
      // carry; the connector overwrites it.
      var argsMember = new object[4] { plugin, function, paramJson, string.Empty };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      // Marking slot 3 as by reference is what makes the connector's written value appear in
      // argsMember[3] after the call; without it the slot would still hold the empty string.
      pm0[3] = true;
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("StateCallCustomfunctionAsync", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);

      // The cookie is read only on a 0 result; for example, a result of 5 leaves asyncCookie null,
      // even if the connector wrote something into slot 3.
      if (result == 0)
      {
        asyncCookie = (string)argsMember[3];
      }
      else
      {
        asyncCookie = null;
      }
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateCallCustomfunctionAsync|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Traced four-argument variant; plugin, function name, input JSON and the returned JSON all
    /// appear in the trace.
    /// </summary>
    public int get_StateCallCustomfunctionSynchronous(string plugin, string functionName, string inputJson, out string json)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateCallCustomfunctionSynchronous|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), plugin, functionName, inputJson));
      var result = StateCallCustomfunctionSynchronous(ComDpConnector, plugin, functionName, inputJson, out json);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateCallCustomfunctionSynchronous|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result, json));
      return result;
    }

    /// <summary>
    /// Five-argument variant; the extra parentHwnd travels by value after the output slot and is
    /// logged on entry.
    /// </summary>
    public int get_StateCallCustomfunctionSynchronous(string plugin, string functionName, string inputJson, out string json, int parentHwnd)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
  String.Format("[{0}]|+get_StateCallCustomfunctionSynchronous|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), plugin, functionName, inputJson, parentHwnd));
      var result = StateCallCustomfunctionSynchronous(ComDpConnector, plugin, functionName, inputJson, out json, parentHwnd);

      Trace.WriteLineIf(ssIntf.Enabled == true,
  String.Format("[{0}]|-get_StateCallCustomfunctionSynchronous|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result, json));
      return result;
    }

    /// <summary>
    /// Seven-argument variant; the entry trace logs no arguments and the exit trace logs only the
    /// result, not the returned JSON.
    /// </summary>
    public int get_StateCallCustomfunctionSynchronous(string plugin, string function, string paramJson, out string returnParamJson, int hwndParent, object xml, int maxStartTimeout)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateCallCustomfunctionSynchronous|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));
      var result = StateCallCustomfunctionSynchronous(ComDpConnector, plugin, function, paramJson, out returnParamJson, hwndParent, xml, maxStartTimeout);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateCallCustomfunctionSynchronous|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Forwards 17 positional arguments: plugin, function, the synchronous flag, seven input
    /// strings p0 to p6, and seven ref strings o0 to o6 whose current values are sent in and
    /// replaced by the connector's.
    /// </summary>
    public int get_StateCallPluginFunction(string plagin, string function, bool synchronous, string p0, string p1, string p2, string p3, string p4, string p5, string p6, ref string o0, ref string o1, ref string o2, ref string o3, ref string o4, ref string o5, ref string o6)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateCallPluginFunction|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

      var argsMember = new object[17] { plagin, function, synchronous, p0, p1, p2, p3, p4, p5, p6, o0, o1, o2, o3, o4, o5, o6 };

      // Only slots 10 to 16, the o0 to o6 positions, are flagged by reference; the inputs in slots
      // 0 to 9 go by value.
      ParameterModifier pm0 = new ParameterModifier(17);
      pm0[10] = true;
      pm0[11] = true;
      pm0[12] = true;
      pm0[13] = true;
      pm0[14] = true;
      pm0[15] = true;
      pm0[16] = true;

      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("StateCallPluginFunction", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);

      // The outputs are copied back regardless of the result code, and the `as string` means a
      // slot the connector left null or filled with a non-string becomes null.
      o0 = argsMember[10] as string;
      o1 = argsMember[11] as string;
      o2 = argsMember[12] as string;
      o3 = argsMember[13] as string;
      o4 = argsMember[14] as string;
      o5 = argsMember[15] as string;
      o6 = argsMember[16] as string;

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateCallPluginFunction|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Traced wrapper around the untraced StateCommitObjectState overload; the stateId is logged on
    /// entry.
    /// </summary>
    public int get_StateCommitObjectState(int stateId)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateCommitObjectState|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), stateId));
      var result = StateCommitObjectState(ComDpConnector, stateId); ;
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateCommitObjectState|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Traced wrapper; stateId, property name and value all appear in the entry trace.
    /// </summary>
    public int get_StateSetObjectProperty(int stateId, string property, string value)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
  String.Format("[{0}]|+get_StateSetObjectProperty|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), stateId, property, value));
      var result = StateSetObjectProperty(ComDpConnector, stateId, property, value);
      Trace.WriteLineIf(ssIntf.Enabled == true,
  String.Format("[{0}]|-get_StateSetObjectProperty|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Builds its own call instead of using the untraced StateSetParentObject overload, but passes
    /// the same three by-value arguments in the same order.
    /// </summary>
    public int get_StateSetParentObject(int stateID, string parentObjectName, string parentObjekctID)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+get_StateSetParentObject|{1}|", ssIntf.DisplayName, DateTime.Now.ToString("o")));

      var argsMember = new object[3] { stateID, parentObjectName, parentObjekctID };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      ParameterModifier[] pma = { pm0 };
      var result = (int)ComDpConnector.GetType().InvokeMember("StateSetParentObject", getBindingFlags(ComDpConnector), null, ComDpConnector, argsMember, pma, null, null);

      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-get_StateSetParentObject|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Untraced raw call. Slot 1 (int, seeded with 0) and slot 2 (string, seeded with empty) are
    /// by-reference outputs, while the cookie and the xml stream go by value.
    /// </summary>
    public int PopAsyncResult(object dpConnector, string asyncCookie, out int callResult, out string jsonResult, IStream xml)
    {
      object[] argsMember = new object[4] { asyncCookie, 0, string.Empty, xml };

      ParameterModifier pm0 = new ParameterModifier(argsMember.Length);
      pm0[1] = true;
      pm0[2] = true;
      ParameterModifier[] pma = { pm0 };
      var result = (int)dpConnector.GetType().InvokeMember("PopAsyncResult", getBindingFlags(ComDpConnector), null, dpConnector, argsMember, pma, null, null);
      // Both outputs are assigned whatever the result code is. Convert.ToInt32 turns any numeric
      // slot value into an int, while the (string) cast lets a null through but throws for a
      // non-string.
      callResult = Convert.ToInt32(argsMember[1]);
      jsonResult = (string)argsMember[2];
      return result;
    }

    /// <summary>
    /// Drops both a null reference and the literal text "null", so subscribers never receive
    /// either; any other string, including an empty one, is published.
    /// </summary>
    public void SetOnDpJson(string json)
    {
      if (json != null && json != "null")
      {
        Trace.WriteLineIf(ssIntf.Enabled == true,
            String.Format("[{0}]|SetOnDpJson|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), json));

        // A Subject calls its subscribers synchronously, so every subscriber's handler runs on the
        // caller's thread before SetOnDpJson returns.
        jsonObserver.OnNext(json);
      }
    }

    /// <summary>
    /// Untraced raw call using the InvokeMember overload without modifiers, so all four arguments
    /// go by value and nothing is written back.
    /// </summary>
    public int StateBeginObjectState(object dpConnector, string objectName, String objectId, String stateName, int actionId)
    {
      var argsMember = new object[4] { objectName, objectId, stateName, actionId };
      return (int)dpConnector.GetType().InvokeMember("StateBeginObjectState", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }

    /// <summary>
    /// Traced wrapper whose exit line also logs the cookie, which is null when the call failed.
    /// </summary>
    public int StateCallCustomfunctionAsync(string plugin, string functionName, string inputJson, out string asyncCookie)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+StateCallCustomfunctionAsync|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), plugin, functionName, inputJson));
      var result = StateCallCustomfunctionAsync(ComDpConnector, plugin, functionName, inputJson, out asyncCookie);
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|-StateCallCustomfunctionAsync|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result, asyncCookie));
      return result;
    }

    /// <summary>
    /// Same output scheme as get_StateCallCustomfunctionAsync: slot 3 is a by-reference string,
    /// read back into asyncCookie only on a 0 result, otherwise null.
    /// </summary>
    public int StateCallCustomfunctionAsync(object dpConnector, string plugin, string functionName, string inputJson, out string asyncCookie)
    {
      object[] argsMember = new object[4] { plugin, functionName, inputJson, string.Empty };

      ParameterModifier pm0 = new ParameterModifier(4);
      pm0[3] = true;
      ParameterModifier[] pma = { pm0 };
      var result = (int)dpConnector.GetType().InvokeMember("StateCallCustomfunctionAsync", getBindingFlags(dpConnector), null, dpConnector, argsMember, pma, null, null);
      ;
      if (result == 0)
      {
        asyncCookie = (string)argsMember[3];
        return result;
      }
      else
      {
        asyncCookie = null;
        return result;
      }
    }

    /// <summary>
    /// Four-argument form: the JSON output comes back through by-reference slot 3, but only when
    /// the result is 0; any other result yields null.
    /// </summary>
    public int StateCallCustomfunctionSynchronous(object dpConnector, string plugin, string functionName, string inputJson, out string json)
    {
      object[] argsMember = new object[4] { plugin, functionName, inputJson, string.Empty };

      ParameterModifier pm0 = new ParameterModifier(4);
      pm0[3] = true;
      ParameterModifier[] pma = { pm0 };
      var result = (int)dpConnector.GetType().InvokeMember("StateCallCustomfunctionSynchronous", getBindingFlags(dpConnector), null, dpConnector, argsMember, pma, null, null);
      ;
      if (result == 0)
      {
        json = (string)argsMember[3];
        return result;
      }
      else
      {
        json = null;
        return result;
      }
    }
    /// <summary>
    /// Five-argument form: hwndParent sits after the output slot, so slot 3 stays the only
    /// by-reference position.
    /// </summary>
    public int StateCallCustomfunctionSynchronous(object dpConnector, string plugin, string functionName, string inputJson, out string json, int hwndParent)
    {
      object[] argsMember = new object[5] { plugin, functionName, inputJson, string.Empty, hwndParent };

      ParameterModifier pm0 = new ParameterModifier(5);
      pm0[3] = true;
      ParameterModifier[] pma = { pm0 };
      var result = (int)dpConnector.GetType().InvokeMember("StateCallCustomfunctionSynchronous", getBindingFlags(dpConnector), null, dpConnector, argsMember, pma, null, null);
      ;
      if (result == 0)
      {
        json = (string)argsMember[3];
        return result;
      }
      else
      {
        json = null;
        return result;
      }
    }
    /// <summary>
    /// Seven-argument form: xml and maxStartTimeout follow hwndParent by value, and slot 3 remains
    /// the sole output, returned only on a 0 result.
    /// </summary>
    public int StateCallCustomfunctionSynchronous(object dpConnector, string plugin, string functionName, string inputJson, out string json, int hwndParent, object xml, int maxStartTimeout)
    {
      object[] argsMember = new object[7] { plugin, functionName, inputJson, string.Empty, hwndParent, xml, maxStartTimeout };
      ParameterModifier pm0 = new ParameterModifier(7);
      pm0[3] = true;
      ParameterModifier[] pma = { pm0 };
      var result = (int)dpConnector.GetType().InvokeMember("StateCallCustomfunctionSynchronous", getBindingFlags(dpConnector), null, dpConnector, argsMember, pma, null, null);

      if (result == 0)
      {
        json = (string)argsMember[3];
        return result;
      }
      else
      {
        json = null;
        return result;
      }
    }
    /// <summary>
    /// Untraced raw call with one by-value int; the result is unboxed to int.
    /// </summary>
    public int StateCommitObjectState(object dpConnector, int stateId)
    {
      var argsMember = new object[1] { stateId };
      return (int)dpConnector.GetType().InvokeMember("StateCommitObjectState", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }

    /// <summary>
    /// Traced wrapper; the whole JSON argument is written into the entry trace.
    /// </summary>
    public int StateCommitObjectStateAsJson(string json)
    {
      Trace.WriteLineIf(ssIntf.Enabled == true,
        String.Format("[{0}]|+StateCommitObjectStateAsJson|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), json));
      var result = StateCommitObjectStateAsJson(ComDpConnector, json);
      Trace.WriteLineIf(ssIntf.Enabled == true,
       String.Format("[{0}]|-StateCommitObjectStateAsJson|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
      return result;
    }

    /// <summary>
    /// Untraced raw call passing the JSON string by value.
    /// </summary>
    public int StateCommitObjectStateAsJson(object dpConnector, string json)
    {
      var argsMember = new object[1] { json };
      return (int)dpConnector.GetType().InvokeMember("StateCommitObjectStateAsJson", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }

    /// <summary>
    /// Untraced raw call; the argument order is stateId, property, value.
    /// </summary>
    public int StateSetObjectProperty(object dpConnector, int stateId, string property, string value)
    {
      var argsMember = new object[3] { stateId, property, value };
      return (int)dpConnector.GetType().InvokeMember("StateSetObjectProperty", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }

    /// <summary>
    /// Untraced raw call; the argument order is stateId, parentObjectName, parentObjectId.
    /// </summary>
    public int StateSetParentObject(object dpConnector, int stateId, string parentObjectName, string parentObjectId)
    {
      var argsMember = new object[3] { stateId, parentObjectName, parentObjectId };
      return (int)dpConnector.GetType().InvokeMember("StateSetParentObject", getBindingFlags(dpConnector), null, dpConnector, argsMember);
    }

    /// <summary>
    /// Chooses how InvokeMember reaches the member. Only a connector whose runtime type's short
    /// name matches the literal exactly (case-sensitive, no namespace) is called as a method; every
    /// other object has its members read as properties, with the array passed as property
    /// arguments.
    /// </summary>
    private BindingFlags getBindingFlags(object conector)
    {
      // Any exception while reading the type, such as a null argument, falls back to GetProperty
      // instead of propagating out of the flag lookup.
      try
      {
        var conectorType = conector.GetType();
        if (conectorType != null && conectorType.Name == "ValvivexFenvonixConnectorAsync")
          return BindingFlags.InvokeMethod;
        else
          return BindingFlags.GetProperty;
      }
      catch
      {
        return BindingFlags.GetProperty;
      }
    }
    /// <summary>
    /// Shared by all instances. The switch is named after the class in lower case ("dpapi"), which
    /// is also the DisplayName in every trace line, and its default value "1" leaves tracing on
    /// unless configuration sets it otherwise.
    /// </summary>
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(DpApi).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(DpApi).ToString(), "1");
  }
}
