/*
 * Starts a background task that waits for the booking server to accept calls, then looks up or
 * registers the practice's AIS database on it and hands a ready data manager to the parent. The
 * constructor builds one binding and one auth client from the normalized server name and port. It
 * then polls until AisGetInfoByUrl answers, treating connection-level failures as a server still
 * starting and any other failure as fatal. Polling tasks pass their results to the outer task
 * through captured local variables. Success or fatal failure sets the event passed in; fatal
 * failures also reach warmupFailed, and Wait blocks on the whole sequence.
 */
using System;
using System.ServiceModel;
using System.Xml;
using System.Linq;
using System.Reactive.Subjects;
using System.ServiceModel.Channels;
using EBooking.Properties;
using System.Collections.Concurrent;
using cz.valvivex.com.EBooking;
using valvivex.lib.service;
using System.Threading;
using System.Threading.Tasks;
using EBooking.PCDR;
using System.Diagnostics;
using System.Net;

namespace EBooking
{

    public class WarmupBackgroundJob
    {
        private static BooleanSwitch ssIntf = new BooleanSwitch( typeof( WarmupBackgroundJob ).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof( WarmupBackgroundJob ).ToString(), "1" );

        /// <summary>
        /// Kept so Wait stops blocking when the same token that drives the warmup is cancelled.
        /// </summary>
        private CancellationToken cancellationToken;
        /// <summary>
        /// Holds the continuation of the warmup task, not the warmup task itself, so waiting on it
        /// also covers the warmupFailed call made when the warmup faults.
        /// </summary>
        private Task warmapTask;

        public WarmupBackgroundJob( System.Threading.CancellationToken cancellationToken, IWarmupBackgroundJob parent, ManualResetEvent evrovioInitialized, IInitStruct initStruct, WarmupFailedCallback warmupFailed )
        {
            // The shared core also serves as the login state provider for the data manager proxy
            // created after a successful warmup.
            ILoginInfoClientSide stateProvider = parent.G2SharedCore;
            this.cancellationToken = cancellationToken;
            var binding = StartupToolbox.createBindig();
            var normalizedServerName = normalizeServerName( initStruct.ServerName );
            System.ServiceModel.EndpointAddress valvivexEnpointAdress = StartupToolbox.createEvroVioEndopintAddress( normalizedServerName, initStruct.ServerPort );
            global::auth.AuthClient evrovioClient = new global::auth.AuthClient( binding, valvivexEnpointAdress );
            this.warmapTask = Task.Factory.StartNew( () =>
               {
                   string serverName;
                   string serverPort;
                   Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|+EBooking.EBookingClient.Init2.warmapTask|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                   System.Xml.XmlElement manifest = null;
                   // Null means the server has not answered yet; this value, manifest, aisDbId and
                   // the exception below are written by the polling tasks and read by this loop.
                   bool? aisExists = null;
                   var stopWatch = new Stopwatch();
                   Exception evrovioInitializedException = null;
                   var aisDbId = Guid.Empty;
                   var answerLock = new object();
                   stopWatch.Start();
                   // Each pass starts one probe task and then sleeps; the loop ends when a probe
                   // has stored an answer in aisExists, when a fatal error has been recorded, or
                   // when the token is cancelled.
                   while ( !aisExists.HasValue && evrovioInitializedException == null )
                   {
                       Task.Factory.StartNew( () =>
                       {
                           Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|+EBooking.EBookingClient.Init2.warmapTask.loopTask|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                           int version;
                           // GetCert is called first on every probe and its version result is
                           // discarded; if it throws, the lookup is skipped and the failure goes
                           // to the continuation below.
                           evrovioClient.GetCert( out version );
                           Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|GetCert called|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                           System.Xml.XmlElement probeManifest;
                           Guid probeDbId;
                           var probeExists = evrovioClient.AisGetInfoByUrl( out probeManifest, out serverName, out serverPort, out probeDbId, initStruct.AisType, initStruct.AisUrl );
                           lock ( answerLock )
                           {
                               // Only the first answer is kept; later probes leave the stored results alone.
                               if ( !aisExists.HasValue )
                               {
                                   manifest = probeManifest;
                                   aisDbId = probeDbId;
                                   aisExists = probeExists;
                               }
                           }
                           if ( aisExists.HasValue && aisExists.Value )
                           {
                               // The id is published to the parent as soon as an existing database
                               // is found; a database that does not exist yet gets its id
                               // published only after AisSubscribe.
                               parent.AisDbId = aisDbId;
                           }
                           Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|-EBooking.EBookingClient.Init2.warmapTask.loopTask|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                       }, cancellationToken ).ContinueWith( t =>
                        {
                            Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|EBooking.EBookingClient.Init2.warmapTask.loopTask.Continue|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), t.IsCompleted, t.IsFaulted, t.IsCanceled ) );
                            if ( t.IsFaulted )
                            {
                                // Connection-level failures such as EndpointNotFoundException are
                                // only traced, leaving aisExists null so the loop probes again;
                                // any other failure is stored and ends the loop.
                                if ( isInnerExceptionWarmupProblem( t.Exception.InnerException ) )
                                {
                                    System.Exception ex = t.Exception.InnerException;
                                    Trace.WriteLine( string.Format( "EX - evrovio not yet started|{0}|{1}|{2}", DateTime.Now.ToString( "o" ), ex.GetType().Name, ex.Message ) );
                                }
                                else
                                {
                                    evrovioInitializedException = t.Exception;
                                    Trace.WriteLine( string.Format( "EX - warm starting evrovio|{0}", DateTime.Now.ToString( "o" ) ) );
                                    Trace.WriteLine( t.Exception.ToString() );
                                    // The event is set on fatal failure too, so a thread blocked
                                    // on it wakes up instead of waiting for a success that will
                                    // not come.
                                    evrovioInitialized.Set();
                                    Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|evrovioInitialized.Set();|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                                }
                            }
                        }, cancellationToken ).ContinueWith( t =>
                        {
                            Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|+EBooking.EBookingClient.Init2.warmapTask.Continue|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), t.IsCompleted, t.IsFaulted, t.IsCanceled ) );
                            // This continuation only sees a fault if the classification step above
                            // threw; that exception is then treated as fatal.
                            if ( t.IsFaulted )
                            {
                                evrovioInitializedException = t.Exception;
                                Trace.WriteLine( string.Format( "EX - unexpected error afted AisGetInfoByUrl|{0}", DateTime.Now.ToString( "o" ) ) );
                                Trace.WriteLine( t.Exception.ToString() );
                            }
                            Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|-EBooking.EBookingClient.Init2.warmapTask.Continue|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), t.IsCompleted, t.IsFaulted, t.IsCanceled ) );
                        }, cancellationToken );
                       // Example: 10 seconds into the warmup each pass waits 400 ms, and once more
                       // than 400 seconds have passed it waits 1000 ms. A signalled token ends the
                       // wait and the loop at once.
                       var finalTimout = stopWatch.Elapsed.TotalSeconds > 400 ? 1000 : 400;
                       if ( cancellationToken.WaitHandle.WaitOne( finalTimout ) )
                       {
                           break;
                       }
                   }

                   if ( evrovioInitializedException != null )
                   {
                       // A fatal error takes precedence over any answer; after cancellation with
                       // no answer neither branch runs and the event is left unset.
                       warmupFailed( evrovioInitializedException, "Init2 from asyncInit", new StackTrace( true ) );
                   }
                   else if ( aisExists.HasValue )
                   {
                       if ( !aisExists.Value )
                       {
                           // A database the server does not know yet is subscribed with the
                           // certificate, which also supplies its id and manifest.
                           aisDbId = evrovioClient.AisSubscribe( out manifest, initStruct.AisType, initStruct.AisUrl, initStruct.Certificate );
                       }
                       parent.AisDbId = aisDbId;
                       // The database is started with serial, key and products, then each module
                       // is initialized in list order, all before the data manager is built.
                       evrovioClient.AisStart( aisDbId, initStruct.Serial, initStruct.Key, initStruct.Products );
                       foreach ( var module in initStruct.Modules )
                       {
                           evrovioClient.AisInitModule( aisDbId, module.Module, module.Version );
                       }
                       EndpointAddress endpointAdress = StartupToolbox.createEbookingEndopintAddress( normalizedServerName, initStruct.ServerPort );
                       Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|+EBooking.EBookingClient.Scheduler|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                       var dataManagerServerProxy = new global::DataManagerProxy( binding, endpointAdress, stateProvider );
                       // The manifest reaches the data manager as a one-element observable that
                       // emits it and completes.
                       var dataDocsRaw = System.Reactive.Linq.Observable.Return<System.Xml.XmlElement>( manifest );
                       var dataManager = new DataManager( dataManagerServerProxy, parent.G2SharedCore, dataDocsRaw );
                       // A failure to resolve the messaging URL is only traced, so it never stops
                       // the warmup; the parent's URL is left unchanged when the resolver returns
                       // null.
                       try
                       {
                           string emessageUrl = EMessageUrlResolver.UrlFromIInitStruct( initStruct, aisDbId, G2SharedCore.BetaEnabled );
                           if ( emessageUrl != null )
                               parent.G2SharedCore.EMessageUrl = emessageUrl;
                       }
                       catch ( Exception ex )
                       {
                           Trace.WriteLine( ex.ToString() );
                       }
                       // The data manager is handed over before the event is set, so anyone woken
                       // by the event can already find it on the parent.
                       parent.SetDataManagerDelayed( dataManager );
                       evrovioInitialized.Set();
                       Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|evrovioInitialized.Set();|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                       Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|-EBooking.EBookingClient.Scheduler|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                   }
                   Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|-EBooking.EBookingClient.Init2.warmapTask|{1}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ) ) );
                   return;
               }, cancellationToken ).ContinueWith( initTask =>
                 {
                     // Runs without the token, so it fires even after cancellation; a fault here,
                     // for example from AisSubscribe or AisStart, reaches warmupFailed without
                     // setting the event.
                     if ( initTask.IsFaulted )
                     {
                         warmupFailed( initTask.Exception, "initTask.IsFaulted", new StackTrace( true ) );
                     }
                     try
                     {
                         evrovioClient.Close();
                     }
                     catch ( Exception )
                     {
                         evrovioClient.Abort();
                     }
                 } );
        }

        public bool Wait( int INIT_TIMEOUT )
        {
            // Returns false when the timeout in milliseconds passes first; cancelling the token
            // makes the wait throw OperationCanceledException instead.
            return this.warmapTask.Wait( INIT_TIMEOUT, this.cancellationToken );
        }

        private static bool isInnerExceptionWarmupProblem( Exception innerException )
        {
            // Example: a CommunicationException wrapping a WebException with status ConnectFailure
            // counts as a server still starting and is retried, while one with ProtocolError is
            // fatal.
            return innerException != null &&
                ( innerException is EndpointNotFoundException
                || innerException is TimeoutException
                // Unable to read data from the transport connection: An existing connection was forcibly closed by the remote host
                // Nastane i tehdy, kdyz server ceka, az bude volna vlakna obslouzit prichozi pozadavky a TCP Listen
                // celkovy timeout pozadavku na TCP Listen je cca 24s, potom nastane EndpointNotFoundException
                // :Tcp: Server stream failed to accept a new connection (grant of
                //new connection was canceled due to software abort);
                || ( innerException is System.ServiceModel.CommunicationException && ( ( System.ServiceModel.CommunicationException )innerException ).InnerException is WebException && isWebExceptionStatusLowLevelCommunicationProblem( ( ( WebException )( ( System.ServiceModel.CommunicationException )innerException ).InnerException ).Status ) )
                );
        }

        private static bool isWebExceptionStatusLowLevelCommunicationProblem( WebExceptionStatus webExceptionStatus )
        {
            Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|+IsWebExceptionStatusLowLevelCommunicationProblem|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), webExceptionStatus ) );
            Trace.WriteLine( string.Format( "WEBEXCEPTIONSTATUS: {0}", webExceptionStatus.ToString() ) );
            // Every status outside the three listed cases returns true, for example
            // ConnectFailure, Timeout or ReceiveFailure; each status is also traced
            // unconditionally.
            switch ( webExceptionStatus )
            {
                case WebExceptionStatus.ProtocolError:
                case WebExceptionStatus.ServerProtocolViolation:
                case WebExceptionStatus.Success:
                    break;

                default:
                    Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|-IsWebExceptionStatusLowLevelCommunicationProblem|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), true ) );
                    return true;
            }
            Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|-IsWebExceptionStatusLowLevelCommunicationProblem|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString( "o" ), false ) );
            return false;
        }

        private static string normalizeServerName( string initStructServerName )
        {
            string result;
            if ( String.Equals( initStructServerName, "localhost", StringComparison.InvariantCultureIgnoreCase ) )
            {
                result = "127.0.0.1";
                Trace.WriteLineIf( ssIntf.Enabled, string.Format( "[{0}]|normalizing servername |{1}", ssIntf.DisplayName, result ) );
            }
            else
                result = initStructServerName;
            return result;
        }

    }

}
