/*
 * Runs every call to a G2 interface on one dedicated background thread and reconnects through a
 * supplied factory when a call fails. Invoke wraps each request in a G2DefferedCommand, enqueues
 * it, releases one semaphore count, and blocks until the command's event or the cancellation token
 * is signalled. threadProc holds the only live connection in a local variable. For each semaphore
 * count it takes one command, runs it through perform, and stores the result or exception back on
 * the command. perform retries once on a fresh connection from reconnect, which calls the factory
 * up to three times. Dispose cancels the token, disposes the semaphore and joins the thread, whose
 * finally block disposes the connection.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace valvivex.servermanager.g2server
{
  public class G2PcdrCacheImplDeffered : IG2InterfaceWithUrl, IDisposable
  {
    /// <summary>
    /// Trace switch named after the lower-cased class name; its default value "1" turns the
    /// detailed trace lines on unless configuration sets it otherwise.
    /// </summary>
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(G2PcdrCacheImplDeffered).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(G2PcdrCacheImplDeffered).ToString(), "1");
    public readonly string UriScheme;

    /// <summary>
    /// Single worker that makes every call on the inner connection, so calls on that connection
    /// never run concurrently.
    /// </summary>
    private Thread backgroundthread;
    /// <summary>
    /// Called only from reconnect; a null return is treated as a failed connection attempt.
    /// </summary>
    private Func<IG2InterfaceWithUrl> createMServerConnection;
    /// <summary>
    /// Cancelled only by Dispose; both blocked Invoke callers and the worker wait on its
    /// WaitHandle, so cancelling wakes all of them.
    /// </summary>
    private CancellationTokenSource cts = new CancellationTokenSource();
    private ManualResetEvent disposeEvent = new ManualResetEvent(false);
    /// <summary>
    /// Per-instance id written into trace lines so output from several instances can be told apart.
    /// </summary>
    private Guid id = Guid.NewGuid();
    private ConcurrentQueue<G2DefferedCommand> invokeQueue = new ConcurrentQueue<G2DefferedCommand>();
    /// <summary>
    /// Its count tracks queued commands: Invoke enqueues before it releases, so when the worker
    /// acquires a count the matching item is already in the queue.
    /// </summary>
    private Semaphore invokeQueueSemaphore = new Semaphore(0, Int32.MaxValue);

    /// <summary>
    /// Starts the worker at once and passes the token as the thread state; no connection is created
    /// until the first command reaches perform.
    /// </summary>
    public G2PcdrCacheImplDeffered(string uriScheme, Func<IG2InterfaceWithUrl> factoryMethod)
    {
      this.UriScheme = uriScheme;
      this.createMServerConnection = factoryMethod;

      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+G2PcdrCacheImplDeffered|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, uriScheme));
      backgroundthread = new Thread(threadProc);
      backgroundthread.Start(cts.Token);
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-G2PcdrCacheImplDeffered|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId, uriScheme));
    }

    public string AisType
    {
      get { return "PCDOKTOR"; }
    }

    /// <summary>
    /// Order matters: cancelling first wakes the worker and any waiting Invoke callers, Join then
    /// waits until the worker has left its loop and disposed the connection, and only after that
    /// are the token source and event disposed. Exceptions here are logged and not rethrown.
    /// </summary>
    public void Dispose()
    {
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+Dispose|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
      try
      {
        cts.Cancel();
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Dispose.Canceled|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
        // After this, a Release in a new Invoke throws ObjectDisposedException, and a worker that
        // starts another WaitAny gets the same exception; its outer catch then ends the loop as a
        // cancellation would.
        invokeQueueSemaphore.Dispose();
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|Dispose.invokeQueueSemaphore.Disposed - waiting for threadEnd|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), backgroundthread.ManagedThreadId));

        backgroundthread.Join();
        cts.Dispose();
        disposeEvent.Dispose();
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|this.inner disposed|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
      }
      catch (Exception ex)
      {
        Trace.WriteLine(ex.ToString());
      }
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-Dispose|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
    }

    /// <summary>
    /// Blocks the caller until the worker has run the command. A failure raised on the worker by
    /// the inner interface, the factory or cancellation is rethrown here on the caller's thread.
    /// </summary>
    public JObject Invoke(string url, string g2Func, JContainer inputJson)
    {
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+Invoke|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), backgroundthread.ManagedThreadId, g2Func, inputJson, backgroundthread.ManagedThreadId));
      // The using disposes the command's event once this call returns or throws.
      using (G2DefferedCommand futureResult = new G2DefferedCommand(url, g2Func, inputJson))
      {
        this.invokeQueue.Enqueue(futureResult);
        int relout = this.invokeQueueSemaphore.Release();
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|semaphore released|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId, relout));

        // WaitAny reports the lowest signalled index, so a finished command is still returned if
        // disposal started at the same moment; index 1 means only the token fired, and the
        // command's outcome is abandoned.
        if (WaitHandle.WaitAny(new WaitHandle[] { futureResult.WaitHandle, cts.Token.WaitHandle }) == 0)
        {
          // A non-null Exception marks failure; a successful call can still return a null Result
          // if the inner interface returned null.
          if (futureResult.Exception != null)
            throw futureResult.Exception;
          else
          {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-Invoke|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), futureResult.Result, id, backgroundthread.ManagedThreadId));
            return futureResult.Result;
          }
        }
        else
          throw new ObjectDisposedException(typeof(G2PcdrCacheImplDeffered).Name);
      }
    }

    /// <summary>
    /// Runs one command on the worker's connection, passed by ref so a replacement outlives this
    /// call. Example: if the live connection throws, it is disposed and nulled, reconnect builds a
    /// new one and the command is sent a second time. If that also throws, the new connection is
    /// disposed and the exception goes back to the command. On the first command inner is still
    /// null, so only the second block runs. A command is therefore sent at most twice.
    /// </summary>
    private JObject perform(CancellationToken token, ref IG2InterfaceWithUrl inner, string url, string g2func, JContainer inputJson)
    {
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+perform|{1}|{2}|{3}|{4}|{5}|{6}|{7}", ssIntf.DisplayName, DateTime.Now.ToString("o"), token, inner, g2func, inputJson, id, backgroundthread.ManagedThreadId));
      JObject result = null;
      if (inner != null)
      {
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|inner != null", ssIntf.DisplayName));
        try
        {
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|inner.Invoke(g2func, inputJson)|{1}|{2}", ssIntf.DisplayName, g2func, inputJson));
          result = inner.Invoke(url, g2func, inputJson);
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|result of inner.Invoke(g2func, inputJson)|{1}|{2}|{3}", ssIntf.DisplayName, g2func, inputJson, result));

        }
        catch (Exception ex1)
        {
          // The first failure is only logged; the command is retried below on a new connection.
          Trace.WriteLine(ex1.ToString());
          try
          {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|inner.Dispose()", ssIntf.DisplayName));
            inner.Dispose();
          }
          catch (Exception ex1a)
          {
            Trace.WriteLine(ex1a.ToString());
          }
          inner = null;
        }
      }

      if (inner == null)
      {
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|inner == null|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
        try
        {
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|reconnect(token)|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
          inner = reconnect(token);
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|result of reconnect(token)|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId, inner));

          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|inner.Invoke#2(g2func, inputJson)|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
          result = inner.Invoke(url, g2func, inputJson);
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|result of inner.Invoke#2(g2func, inputJson)|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, g2func, inputJson, result, id, backgroundthread.ManagedThreadId));
        }
        catch (Exception ex2)
        {
          Trace.WriteLine(ex2.ToString());
          try
          {
            if (inner != null)
            {
              inner.Dispose();
              inner = null;
            }
          }
          catch (Exception ex2a)
          {
            Trace.WriteLine(ex2a.ToString());
          }
          inner = null;
          // inner is cleared before rethrowing so that the next command starts with a reconnect
          // instead of reusing the failed connection.
          throw;
        }
      }
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-perform|{1}|{2}|{3}|{4}|{5}|{6}|{7}|{8}", ssIntf.DisplayName, DateTime.Now.ToString("o"), token, inner, g2func, inputJson, result, id, backgroundthread.ManagedThreadId));
      return result;
    }

    /// <summary>
    /// Makes up to three factory calls with no delay between them and checks for cancellation
    /// before each call. The first call that returns without throwing ends the loop. If that value
    /// is null, the last factory exception is rethrown, or InvalidOperationException is thrown when
    /// none was caught. Example: the factory returns null on attempt 0, the loop breaks, and
    /// InvalidOperationException follows.
    /// </summary>
    private IG2InterfaceWithUrl reconnect(CancellationToken token)
    {
      IG2InterfaceWithUrl inn = null;
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+reconnect|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
      Exception hideException = null;
      try
      {
        for (int i = 0; i < 3; i++)
        {
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|starting reconnect|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId, i));
          token.ThrowIfCancellationRequested();
          try
          {
            inn = createMServerConnection();
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|create inner retry success|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId, i));
            break;
          }
          catch (Exception exinner)
          {
            hideException = exinner;
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|create inner retry FAILED|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId, i));
            Trace.WriteLine(exinner.ToString());
          }
        }
      }
      catch (Exception ex)
      {
        // Factory exceptions are caught inside the loop, so mainly the cancellation from
        // ThrowIfCancellationRequested gets here; perform then passes it on to the waiting
        // command.
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|create inner unexpectaly FAILED|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
        Trace.WriteLine(ex.ToString());
        throw;
      }
      if (inn == null)
      {
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|create inner failed - result == null|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
        if (hideException != null)
          throw hideException;
        else
          throw new InvalidOperationException(String.Format("Nepodařilo se sestavit spojení do Caché"));
      }
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-reconnect|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
      return inn;
    }

    /// <summary>
    /// Worker loop; state is the CancellationToken given to Start. inner lives across commands
    /// until a failure replaces it or the loop ends.
    /// </summary>
    private void threadProc(object state)
    {
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+threadProc|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), id, backgroundthread.ManagedThreadId));
      IG2InterfaceWithUrl inner = null;
      try
      {
        CancellationToken cancelToken = (CancellationToken)state;

        while (true)
        {
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+threadProc.beforeWait|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
          // When both handles are signalled, WaitAny reports the semaphore (index 0), so a queued
          // command is taken before the token is noticed.
          int waitOut = WaitHandle.WaitAny(new WaitHandle[] { invokeQueueSemaphore, cancelToken.WaitHandle });
          Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+threadProc.afterWait|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
          if (waitOut != 0)
          {
            Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|+threadProc.cancellation token raised - bailing out|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
            break;
          }
          else
          {
            G2DefferedCommand command;
            // Every count follows an Enqueue, so this is expected to succeed; if it does not, the
            // count is consumed and nothing runs.
            if (invokeQueue.TryDequeue(out command))
            {
              try
              {
                JObject result = perform(cancelToken, ref inner, command.Url, command.G2Func, command.InputJson);
                // The command is completed with the result here, or with perform's exception in
                // the catch, and either one releases its waiting Invoke caller.
                command.RegisterResult(result, null);
              }
              catch (Exception ex)
              {
                command.RegisterResult(null, ex);
              }
            }
          }
        }
      }
      catch (Exception exx)
      {
        // Reached when the wait itself throws, for example on the disposed semaphore; the loop
        // ends just as it does on cancellation.
        Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-threadProc|EXCEPTION|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), exx.ToString()));
      }
      finally
      {
        // The worker owns the connection, so it disposes it on every exit from the loop.
        if (inner != null)
        {
          try
          {
            inner.Dispose();
          }
          catch (Exception exd)
          {
            Trace.WriteLine(exd.ToString());
          }
          inner = null;
        }
      }
      Trace.WriteLineIf(ssIntf.Enabled, String.Format("[{0}]|-threadProc|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
    }

    #region nested type G2DefferedCommand
    /// <summary>
    /// One-shot future for a single queued call: the caller waits on WaitHandle and the worker
    /// fills it through RegisterResult.
    /// </summary>
    public class G2DefferedCommand : IDisposable
    {
      public readonly string G2Func;
      public readonly JContainer InputJson;
      public readonly string Url;
      private ManualResetEvent doneEvent;
      private Exception exception;
      private JObject result;

      public G2DefferedCommand(string url, string g2Func, JContainer inputJson)
      {
        this.Url = url;
        this.G2Func = g2Func;
        this.InputJson = inputJson;

        this.doneEvent = new ManualResetEvent(false);
      }

      public Exception Exception
      {
        get { return this.exception; }
      }

      public JObject Result
      {
        get { return this.result; }
      }

      public WaitHandle WaitHandle
      {
        get { return this.doneEvent; }
      }

      public void Dispose()
      {
        this.doneEvent.Dispose();
      }

      /// <summary>
      /// Stores the outcome before setting the event, so a waiter that wakes on the event reads the
      /// filled fields; a null ex means success.
      /// </summary>
      public void RegisterResult(JObject result, Exception ex)
      {
        this.result = result;
        this.exception = ex;
        this.doneEvent.Set();
      }
    }
    #endregion
  }
}
