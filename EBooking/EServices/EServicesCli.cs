/*
 * Runs named eServices functions asynchronously through DpApi using the Begin/End IAsyncResult
 * pattern, and reports the outcome of each call to subscribers as error information.
 * BeginCallEservices starts the call and gets back a token. It then builds a private state machine
 * that watches DpApi.JsonObserver for the first parsed result carrying that token.
 * EndCallEservices blocks on that machine, disposes it, cancels the token and raises
 * NewDpErrorInfo, with an error record on failure or null on success. The constructor opens the
 * "AppointmentRequestList" object state and Dispose closes it, so one instance should span the
 * whole period in which calls are made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json.Linq;
using EBooking;
using System.Threading;
using cz.valvivex.com.EBooking;
using System.ServiceModel;
using System.Diagnostics;
using System.Collections.Concurrent;
using EbookingContract.ESERVICES;
using valvivex.lib;

namespace EBooking.EServices
{
    /// <summary>
    /// Adapts a plain exception to IEservicesError: Description is the full ToString text,
    /// ErrorMessage is Message, and Function is the exception's type name, not a called function.
    /// </summary>
    public class EservicesErrorExceptionWrapper : IEservicesError
    {
        public EservicesErrorExceptionWrapper(Exception ex)
        {
            this.ex = ex;
        }

        public string Description { get { return this.ex.ToString(); } }
        public string ErrorMessage { get { return this.ex.Message; } }
        public string Function { get { return this.ex.GetType().Name; } }

        public DateTime Timestamp { get { return this.timestamp; } }

        private Exception ex;
        /// <summary>
        /// Captured once, when the wrapper is constructed, not when the exception was thrown.
        /// </summary>
        private DateTime timestamp = DateTime.Now;
    }

    public class EServicesCli:IDisposable
    {
        public readonly DpApi DpApi;

        public readonly IList<AppointmentRequestOperation> AppointmentRequestOperations = new List<AppointmentRequestOperation>();
        /// <summary>
        /// Switch named after the lowercased class name, with a default value of "1", so interface
        /// tracing is enabled unless configuration switches it off; every Trace call below is gated
        /// on it.
        /// </summary>
        static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(EServicesCli).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EServicesCli).ToString(), "1");
        /// <summary>
        /// Opens the "AppointmentRequestList" object state as soon as the client exists; Dispose
        /// sends the matching "close" with the same arguments.
        /// </summary>
        public EServicesCli(DpApi dpApi)
        {
            this.DpApi = dpApi;

            DpApi.get_StateBeginObjectState(
                "AppointmentRequestList",
                "-1",
                "open", 0);

        }
        /// <summary>
        /// Raised from EndCallEservices after each finished call, with a DpErrorInfo on failure and
        /// null on success, so listeners can clear an earlier error indication.
        /// </summary>
        public event NewDpErrorInfoCallback NewDpErrorInfo;
        public delegate void NewDpErrorInfoCallback(DpErrorInfo dpErrorInfo);
        /// <summary>
        /// Error record built from a failed custom-function result; the timestamp is taken at
        /// construction, i.e. when EndCallEservices detects the failure.
        /// </summary>
        public class DpErrorInfo : IEservicesError
        {
            public DpErrorInfo(IStateCallCustomfunctionResult dpResult)
            {
                this.timestamp = DateTime.Now;
                this.dpResult = dpResult;
            }

            /// <summary>
            /// Only the concrete StateCallCustomfunctionResult carries the raw JSON; any other
            /// implementation yields null.
            /// </summary>
            public string Description
            {
                get
                {
                    string description = null;
                    StateCallCustomfunctionResult resultWithJsonString = DpResult as StateCallCustomfunctionResult;
                    if (resultWithJsonString != null)
                    {
                        description = resultWithJsonString.JsonString;
                    }
                    return description;
                }
            }

            public IStateCallCustomfunctionResult DpResult => this.dpResult;

            public string ErrorMessage
            {
                get
                {
                    string description = null;
                    if (DpResult != null)
                    {
                        if (DpResult.DpError != null)
                        {
                            description = DpResult.DpError.ErrorMessage;
                        }
                    }
                    // The server's own DpError message is shown only when it is non-blank and
                    // contains none of the listed phrases; otherwise, including when there is no
                    // result or no DpError, the uniform EsErrorHelper message is returned instead.
                    var uniErrorMessage = EsErrorHelper.UniErrorMessage;
                    var oldMessages = new List<string>{"Lost connection to server", "Neplatné ID zdravotního zařízení", "Account of participant is invalid"};
                    if (description != null && !string.IsNullOrEmpty(description.Trim()) && (oldMessages.Any((message => description.Contains(message)))) == false) {
                        return description;
                    }

                    return uniErrorMessage;
                }
            }
            public string Function
            {
                get
                {
                    string functionName = null;
                    StateCallCustomfunctionResult resultWithFunctionName = DpResult as StateCallCustomfunctionResult;
                    if (resultWithFunctionName != null)
                    {
                        functionName = resultWithFunctionName.Function;
                    }
                    return functionName;
                }
            }

            public DateTime Timestamp
            {
                get
                {
                    return this.timestamp;
                }
            }

            /// <summary>
            /// Day, month and hour are not zero-padded, but the minute is, so hour 9 and minute 5
            /// appear as "9:05".
            /// </summary>
            public string TimeStampFormatted => string.Format("{0}. {1}. {2}, {3}:{4:00}", timestamp.Day, timestamp.Month, timestamp.Year, timestamp.Hour, timestamp.Minute);

            public override string ToString()
            {
                return string.Format("DpErrorInfo|{0}|{1}", this.dpResult, timestamp);
            }

            private IStateCallCustomfunctionResult dpResult;
            private DateTime timestamp;
        }

        /// <summary>
        /// Starts an eServices function call and returns an IAsyncResult that completes when the
        /// matching reply arrives on JsonObserver; each call must later be passed to
        /// EndCallEservices.
        /// </summary>
        public IAsyncResult BeginCallEservices(string functionName, JObject inputJ, AsyncCallback callback, object asyncState)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+BeginCallEservices|{1}|{2}|{3}|{4}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), asyncState, functionName, inputJ));
            string asyncToken;

            // A non-zero return code means the call was not started, and an exception is thrown
            // before any state machine exists; on zero, asyncToken identifies the reply to wait
            // for.
            var res = DpApi.StateCallCustomfunctionAsync("host:vitax", functionName, inputJ.ToString(), out asyncToken);
            if (res != 0)
            {
                throw new System.InvalidOperationException(string.Format("Selhalo volání {0} s chybou {1}", functionName, res));
            }
            // The state machine subscribes during construction, filtering replies by this token.
            IAsyncResult asRes = new callEservicesStatemMachine(JsonObserver, asyncToken, callback, asyncState);
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-BeginCallEservices|{1}|{2}|{3}|{4}|{5}",
                ssIntf.DisplayName, DateTime.Now.ToString("o"), asyncState, functionName, inputJ, asRes));
            return asRes;
        }

        /// <summary>
        /// Closes the object state opened in the constructor; pending calls are not touched here.
        /// </summary>
        public void Dispose()
        {
            DpApi.get_StateBeginObjectState(
                "AppointmentRequestList",
                "-1",
                "close", 0);
        }

        /// <summary>
        /// Completes a call started by BeginCallEservices, blocking until the reply arrives. It
        /// only accepts the object that Begin returned, and it returns the parsed result after
        /// reporting it through NewDpErrorInfo.
        /// </summary>
        public IStateCallCustomfunctionResult EndCallEservices(System.IAsyncResult asyncResult)
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+EndCallEservices|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), asyncResult));
            if (asyncResult == null) throw new ArgumentNullException(nameof(asyncResult));
            if (!(asyncResult is callEservicesStatemMachine)) { throw new InvalidCastException("Byl očekáván asyncResult typu CallEservicesStatemMachine"); }
            var esm = asyncResult as callEservicesStatemMachine;
            // Blocks indefinitely until the state machine's event is set by a matching reply.
            esm.AsyncWaitHandle.WaitOne();
            var result = esm.Result;
            var asyncCookie = esm.AsyncToken;
            // Token is read before disposing, because disposal removes the subscription and the
            // wait handle.
            esm.Dispose();
            // The token is released on the DpApi side once its reply has been consumed.
            DpApi.get_CancelAsync(asyncCookie);
            // A call counts as failed when the call result is anything but "0" or when a DpError
            // is present, even if the other check passes.
            if (result.CallResult != "0" || result.DpError != null)
            {
                //zpracovani erroru
                DpErrorInfo errorInfo = new DpErrorInfo(result);
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EndCallEservices:error|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), errorInfo));
                if (this.NewDpErrorInfo != null)
                {
                    this.NewDpErrorInfo(errorInfo);
                }
            }
            else
            {
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EndCallEservices:success|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                if (this.NewDpErrorInfo != null)
                {
                    this.NewDpErrorInfo(null); // ok, error solved, network error tooltip should disable
                }
            }
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-EndCallEservices|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), result));
            return result;
        }

        /// <summary>
        /// Passes the token straight to DpApi; the boolean result comes from DpApi.
        /// </summary>
        public bool CancelAsync(string asyncCookie)
        {
            return DpApi.get_CancelAsync(asyncCookie);
        }

        public bool IsVitaXConnected => DpApi.get_IsVitaXConnected();

        public IObservable<string> JsonObserver => DpApi.JsonObserver;
        public void SetOnDpJson(string json) { DpApi.SetOnDpJson(json); }

        /// <summary>
        /// IAsyncResult implementation that completes on the first JSON message on the observable
        /// whose parsed AsyncToken equals the token it was created with.
        /// </summary>
        class callEservicesStatemMachine: System.IAsyncResult, System.IDisposable
        {
            public callEservicesStatemMachine(IObservable<string> jsonObserver, string asyncToken, AsyncCallback callback, object asyncState)
            {
                this.AsyncToken = asyncToken;
                this.state = asyncState;
                if (callback != null)
                {
                    Callback += callback;
                }
                doneEv = new ManualResetEvent(false);
                completed = false;

                // Each message is parsed; messages that fail TryCreate become null and are
                // filtered out along with replies for other tokens. Take(1) ends the subscription
                // after the first match, so later messages with the same token are ignored.
                subscription = jsonObserver.Select(dpJson => {
                    StateCallCustomfunctionResult result;
                    if (!StateCallCustomfunctionResult.TryCreate(EBooking.JObjectParser.Parse(dpJson), out result))
                    {
                        result = null;
                    }
                    return result;
                })
                    .Where(result => result != null && string.Equals(result.AsyncToken,asyncToken))
                    .Take(1)
                    .Subscribe(res =>
                        {
                            // Result and the completed flag are set before the event is signalled,
                            // so a waiter released by WaitOne sees them. The callback runs
                            // afterwards on the observable's thread, and can therefore call
                            // EndCallEservices without blocking.
                            result = res;
                            completed = true;
                            doneEv.Set();
                            if (Callback !=null)
                                Callback(this);
                        },
                        (Exception ex) =>
                        {
                            // Errors raised by the observable sequence are passed to the shared
                            // failure handler rather than to the callback.
                            valvivex.lib.ValvivexContainer.FailException(ex, "EServicesCli", new StackTrace(true), null);
                        }
                    );
                }

            public IStateCallCustomfunctionResult Result { get { return result; } }
            public event AsyncCallback Callback;
            public object AsyncState { get { return state; } }
            public WaitHandle AsyncWaitHandle { get { return doneEv; } }
            /// <summary>
            /// Completion always comes from the observable, never inside BeginCallEservices.
            /// </summary>
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get { return completed; } }
            /// <summary>
            /// Called by EndCallEservices after the wait; it unsubscribes from the JSON stream and
            /// frees the wait handle.
            /// </summary>
            public void Dispose() {
                if(subscription!=null)subscription.Dispose();
                if(doneEv!=null)doneEv.Dispose();
            }

            public readonly string AsyncToken;
            private object state;
            private ManualResetEvent doneEv;
            private bool completed;
            private IStateCallCustomfunctionResult result;
            private IDisposable subscription;
        }
    }
}
