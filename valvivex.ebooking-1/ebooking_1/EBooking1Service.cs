/*
 * Runs a WCF service inside a Windows service. OnStart first points trace output at a log file. It
 * then builds one ServiceHost for DataManagerServerWcf on a loopback HTTP base address with three
 * endpoints: a raw-body REST endpoint, a SOAP endpoint for IDataManagerServer and a SOAP endpoint
 * for IMSQLWcfInterface. Next it applies debug, throttling, metadata, exception-logging and
 * header-adding behaviors and opens the host asynchronously. When the open completes, a callback
 * sends one GET to the base address and only logs the outcome. The host field is shared by
 * OnStart, that callback and OnStop, so OnStop relies on OnStart having assigned it.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceProcess;
using VALVIVEX.Tools.Wcf;
using cz.valvivex.com.EBooking;

namespace valvivex.ebooking_1
{
	public class EBooking1Service : ServiceBase
	{
		#region 'semafory'

		/// <summary>
		/// Trace switch named after the class in lower case ("ebooking1service") with default value
		/// "1", so it is on unless configuration sets it off. Every Trace.WriteLineIf here checks
		/// it, while the exception texts written with Trace.WriteLine are logged regardless.
		/// </summary>
		static private BooleanSwitch ssIntf = new BooleanSwitch(typeof(EBooking1Service).Name.ToLowerInvariant(), "Protokoluje " + typeof(EBooking1Service).Name, "1");

		#endregion

		#region 'konstrukce'

		public EBooking1Service()
		{
			try
			{
				// Creates the container that Dispose later releases and sets the ServiceName the
				// service control manager matches when it starts this entry.
				InitializeComponent();
			} // konec try
			catch
			{
				throw;
			} // konec catch
		} // konec constructoru
		#endregion

		/// <summary>
		/// One limit used for concurrent calls, sessions and instances in the throttling behavior
		/// below; with 200, a 201st simultaneous call waits in the WCF queue until a slot frees.
		/// </summary>
		private const int MAX_CONCURRENT_CALLS = 200;
		/// <summary>
		/// A new value is generated on each OnStart and handed to HeaderAddingServiceBehavior, so
		/// it differs between service runs.
		/// </summary>
		private Guid instanceID;
		/// <summary>
		/// Created in OnStart, used again inside the asynchronous open callback, and aborted and
		/// closed in OnStop.
		/// </summary>
		private ServiceHost myServiceHost;
		protected override void OnStart(string[] args)
		{
			// Start arguments are joined with '^', so args {"a","b"} are logged as "a^b".
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+OnStart|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), string.Join("^", args)));

			try
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|setting log|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

				// When the MsqlLog app setting is present it is a file path. FileMode.Create
				// truncates an existing file, FileShare.ReadWrite lets other processes open it
				// while the service writes, and AutoFlush pushes every trace line to disk at once.
				string logOtput = System.Configuration.ConfigurationManager.AppSettings["MsqlLog"];
				TraceListener log = null;
				try
				{
					if (logOtput != null)
					{
						log = new TextWriterTraceListener(new StreamWriter(new FileStream(logOtput, FileMode.Create, FileAccess.Write, FileShare.ReadWrite)) { AutoFlush = true }, "msql");
					}
					else
					{
						// Without the setting, Tracer.init gets a "logs" folder under the root
						// directory resolved through the container plus the executable's file name
						// without extension, e.g. a process file ebooking.exe gives "ebooking".
						log = valvivex.tools.Tracer.init(Path.Combine(new valvivex.lib.ValvivexContainer().Resolve<valvivex.lib.IEvroVioConfig>().ResolveEvroVioRootDir(), "logs"), Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName));
					}
				}
				catch { }
				// Any failure while building the listener is swallowed by the empty catch above
				// and leaves log null, so startup continues with no file listener instead of
				// failing.
				if (log != null)
				{
					// Sets the name for both branches, including the listener returned by
					// Tracer.init, so it is registered as "msql" whichever branch produced it.
					log.Name = "msql";
					Trace.Listeners.Add(log);
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|setting log - done|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), System.Reflection.Assembly.GetExecutingAssembly().FullName));
				}

				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|initializing servicepoint manager|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), System.Reflection.Assembly.GetExecutingAssembly().FullName));
				// Runs before the host is built and before the warm-up request in the open
				// callback is sent.
				EBooking.StartupToolboxSrv.initServicePointManager();


				var wsUri = new Uri(string.Format("http://{0}:12395/ebooking/ebooking-1", IPAddress.Loopback.ToString()));

				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|url|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), wsUri));

				// All three endpoints below share this host, its port and the DataManagerServerWcf
				// service type; their addresses differ only by path suffix: "/rest", none, and
				// "/msql.svc".
				myServiceHost = new ServiceHost(typeof(DataManagerServerWcf), wsUri);

				// the REST endpoint goes first: added after the base endpoint, Mono's WCF answers the base address with 404
				var restEndpoint = createRestEndpoint(new Uri(string.Format("http://{0}:12395/ebooking/ebooking-1/rest", IPAddress.Loopback.ToString())));
				myServiceHost.Description.Endpoints.Add(restEndpoint);

				// The SOAP endpoint sits exactly on the base address, which is also the URI the
				// warm-up GET in the open callback requests.
				ServiceEndpoint wsEndpoint = createWsEndpoint(wsUri);
				myServiceHost.Description.Endpoints.Add(wsEndpoint);

				ServiceEndpoint msqlEndpoint = createMsqlEndpoint(new Uri(string.Format("http://{0}:12395/ebooking/ebooking-1/msql.svc", IPAddress.Loopback.ToString())));
				myServiceHost.Description.Endpoints.Add(msqlEndpoint);

				// Each standard behavior below is reused if already present in the description
				// (for example from configuration) and added only if missing. The behavior
				// collection is keyed by type and rejects a second instance of the same type.
				var serviceDebugBehave = myServiceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
				if (serviceDebugBehave == null)
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ServiceDebugBehavior not found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					myServiceHost.Description.Behaviors.Add(
						new ServiceDebugBehavior() { IncludeExceptionDetailInFaults = true }
					);
				}
				else
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ServiceDebugBehavior found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					// In both branches, faults sent to clients carry the server exception's
					// details.
					serviceDebugBehave.IncludeExceptionDetailInFaults = true;
				}

				var throtlingBehavior = myServiceHost.Description.Behaviors.Find<ServiceThrottlingBehavior>();
				if (throtlingBehavior == null)
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ServiceThrottlingBehavior NOT found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					myServiceHost.Description.Behaviors.Add(
						new ServiceThrottlingBehavior()
						{
							MaxConcurrentCalls = MAX_CONCURRENT_CALLS,
							MaxConcurrentSessions = MAX_CONCURRENT_CALLS,
							MaxConcurrentInstances = MAX_CONCURRENT_CALLS
						}
					);
				}
				else
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ServiceThrottlingBehavior found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					// An existing throttling behavior gets its limits overwritten, so any values
					// from configuration are replaced by the constant.
					throtlingBehavior.MaxConcurrentCalls = MAX_CONCURRENT_CALLS;
					throtlingBehavior.MaxConcurrentSessions = MAX_CONCURRENT_CALLS;
					throtlingBehavior.MaxConcurrentInstances = MAX_CONCURRENT_CALLS;
				}
					
				var metaBehavior = myServiceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
				if (metaBehavior == null)
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ServiceMetadataBehavior not found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					myServiceHost.Description.Behaviors.Add(
						new ServiceMetadataBehavior() { HttpGetEnabled = true }
					);
				}
				else
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|ServiceMetadataBehavior found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					// With HttpGetEnabled the host answers HTTP GET metadata requests, such as
					// ?wsdl, on the http base address.
					metaBehavior.HttpGetEnabled = true;
				}

				myServiceHost.Description.Behaviors.Add(new ExceptionLoggingServiceBehavior());

				instanceID = Guid.NewGuid();
				myServiceHost.Description.Behaviors.Add(new HeaderAddingServiceBehavior(instanceID));

				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|myServiceHost.BeginOpen|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
				// BeginOpen returns immediately, so OnStart completes and the service reports as
				// started before the host is listening. Open errors surface only in this callback,
				// on a thread-pool thread.
				myServiceHost.BeginOpen(
				(ar) =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|entering myServiceHost.EndOpen|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					try
					{
						// EndOpen rethrows whatever made the open fail, such as the port already
						// being taken. The catch logs it and calls Stop, which leads to OnStop.
						myServiceHost.EndOpen(ar);
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EndOpen succesful|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					}
					catch (Exception ex)
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|EndOpen FAILED|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
						Trace.WriteLine(ex.ToString());
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|stopping service|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
						Stop();
					}

					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|starting async coldStart rq|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					// Sends a single GET to the base address. The response body is never read,
					// only closed, and the result is only traced; nothing else depends on it.
					HttpWebRequest req = (HttpWebRequest)WebRequest.Create(wsUri);
					req.Proxy = new WebProxy("127.0.0.1");
					req.BeginGetResponse(
					(ar2) =>
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart rq async|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
						try
						{
							var resp = req.EndGetResponse(ar2);
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart rq success|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
							resp.Close();
						}
						catch
						{
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart rq FAILED|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
							// On failure the request is aborted so its connection is released.
							req.Abort();
						}
					}
					, null);
				}
				, null);

				// Logged once the open has been queued, not when the host is listening; the open
				// may still be pending or may yet fail.
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|init done|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			} // konec try
			catch (Exception ex)
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|failure during startup|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
				Trace.WriteLine(ex.ToString());
				// Rethrowing from OnStart makes the service control manager treat the start as
				// failed.
				throw;
			} // konec catch

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-OnStart|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
		} // konec metody onStart

		protected override void OnStop()
		{
			try
			{
				myServiceHost.Abort();

				myServiceHost.Close();
			} // konec try
			catch
			{
				throw;
			} // konec catch
		} // konec metody OnStop


		/// <summary>
		/// The IMSQLWcfInterface endpoint uses SOAP 1.1 over plain HTTP with no security and
		/// buffered messages. Messages may be up to 1024*1024*1024 = 1,073,741,824 bytes, receive
		/// times out after 10 minutes and send after 15. Exact host-name comparison means only
		/// requests addressed to the literal loopback host are matched.
		/// </summary>
		private static ServiceEndpoint createMsqlEndpoint(Uri httpUri)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+createMsqlEndpoint|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), httpUri));


			BasicHttpBinding basicBinding = new BasicHttpBinding
			{
				TransferMode = TransferMode.Buffered,
				UseDefaultWebProxy = false,
				HostNameComparisonMode = HostNameComparisonMode.Exact,
				MaxReceivedMessageSize = 1024 * 1024 * 1024,
				ReceiveTimeout = new TimeSpan(0, 10, 0),
				SendTimeout = new TimeSpan(0, 15, 0),
			};
			basicBinding.Security.Mode = BasicHttpSecurityMode.None;

			EndpointAddress httpEndpAddr = new EndpointAddress(httpUri);
			ContractDescription iMsqlContract = ContractDescription.GetContract(typeof(EbookingContract.IMSQLWcfInterface));

			Binding baseBinding;
			var keepAlive = System.Configuration.ConfigurationManager.AppSettings["keepalive"];
			// Only the exact string "0" keeps the plain BasicHttpBinding. A missing setting
			// (null), "1" or any other text takes the custom-binding branch with keep-alive
			// switched on explicitly.
			if ("0".Equals(keepAlive))
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|keepalive disabled|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), keepAlive));
				baseBinding = basicBinding;
			}
			else
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|keepalive enabled|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), keepAlive));

				// Wrapping the binding in a CustomBinding exposes its elements so the HTTP
				// transport element can be changed. The element is searched for and appended only
				// if absent, so the result always has a transport with keep-alive on.
				var customBinding = new CustomBinding(basicBinding);
				var transportElement = customBinding.Elements.Find<HttpTransportBindingElement>();
				if (transportElement == null)
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|transportElement NOT found|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					transportElement = new HttpTransportBindingElement();
					customBinding.Elements.Add(transportElement);
				}
				transportElement.KeepAliveEnabled = true;

				baseBinding = customBinding;
			}

			var result = new ServiceEndpoint(iMsqlContract, baseBinding, httpEndpAddr);

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-createMsqlEndpoint|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), httpUri, result));

			return result;
		}

		private static void createPingRequest(Stream memStream)
		{
			var writer = new System.Xml.XmlTextWriter(memStream, System.Text.Encoding.UTF8);
			writer.WriteStartDocument();
			writer.WriteStartElement("soap", "Envelope", "http://schemas.xmlsoap.org/soap/envelope/");
			writer.WriteStartElement("soap", "Body", "http://schemas.xmlsoap.org/soap/envelope/");
			writer.WriteStartElement("", "Ping", "http://cz.valvivex.com/");
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndElement();
			writer.WriteEndDocument();
			writer.Flush();
		}


		/// <summary>
		/// Builds the REST endpoint for the IRest contract on plain http. TransportCredentialOnly
		/// allows HTTP-level client credentials without TLS, and buffered bodies are limited to
		/// 1,073,741,824 bytes as on the SOAP endpoints.
		/// </summary>
		private static ServiceEndpoint createRestEndpoint(Uri httpUri)
		{
			EndpointAddress httpEndpAddr = new EndpointAddress(httpUri);

			WebHttpBinding webHttpBinding = new WebHttpBinding(WebHttpSecurityMode.TransportCredentialOnly)
			{
				TransferMode = TransferMode.Buffered,
				HostNameComparisonMode = HostNameComparisonMode.Exact,
				MaxReceivedMessageSize = 1024 * 1024 * 1024,
			};

			CustomBinding httpBinding = new CustomBinding(webHttpBinding);
			// Replacing the encoder's content-type mapper with RawContentTypeMapper makes every
			// request body, whatever its Content-Type (e.g. application/json), reach the operation
			// as raw bytes instead of being parsed as XML or JSON.
			httpBinding.Elements.Find<WebMessageEncodingBindingElement>().ContentTypeMapper = new RawContentTypeMapper();

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|geting contract|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			var iRestContract = ContractDescription.GetContract(typeof(EBooking.IRest));

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|creating ServiceEndpoint|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
			ServiceEndpoint result = new ServiceEndpoint(iRestContract, httpBinding, httpEndpAddr);
			// WebHttpBehavior makes the endpoint dispatch requests by URI and HTTP method rather
			// than by SOAP action.
			result.Behaviors.Add(new WebHttpBehavior());

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|upgradeEndpoint adding behaviour|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			return result;
		}


		/// <summary>
		/// Returns Raw for any content type, including a missing one, which is what makes the REST
		/// endpoint hand bodies through unparsed.
		/// </summary>
		private class RawContentTypeMapper : WebContentTypeMapper
		{
			public override WebContentFormat GetMessageFormatForContentType(string contentType)
			{
				return WebContentFormat.Raw;
			}
		}


		/// <summary>
		/// Uses the same binding settings as the plain branch of createMsqlEndpoint, but never
		/// applies the keep-alive customization. Each contract operation that has no
		/// DataContractSerializerOperationBehavior gets a KnownTypesSerializerBehavior; operations
		/// that already have one keep it unchanged.
		/// </summary>
		private static ServiceEndpoint createWsEndpoint(Uri httpUri)
		{
			BasicHttpBinding baseHttpBind = new BasicHttpBinding
			{
				TransferMode = TransferMode.Buffered,
				UseDefaultWebProxy = false,
				HostNameComparisonMode = HostNameComparisonMode.Exact,
				MaxReceivedMessageSize = 1024 * 1024 * 1024,
				ReceiveTimeout = new TimeSpan(0, 10, 0),
				SendTimeout = new TimeSpan(0, 15, 0),
			};
			baseHttpBind.Security.Mode = BasicHttpSecurityMode.None;

			EndpointAddress httpEndpAddr = new EndpointAddress(httpUri);
			ContractDescription iCollectionContract = ContractDescription.GetContract(typeof(IDataManagerServer));
			foreach (var operation in iCollectionContract.Operations)
			{
				if (operation.Behaviors.Find<DataContractSerializerOperationBehavior>() == null)   // Mono: see KnownTypesSerializerBehavior
					operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
			}

			return new ServiceEndpoint(iCollectionContract, baseHttpBind, httpEndpAddr);
		}
		private IDisposable warmupSubjectSubscription;
		private bool warmupSuccessful;
		private void StartWarmupTimer(Uri msqlUri)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+StartWarmupTimer|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

			warmupSubjectSubscription =
			Observable.Timer(TimeSpan.FromSeconds(0), TimeSpan.FromSeconds(1d))
			.Take(60)
			.Where(dummy => warmupSuccessful == false)
			.Do(tick =>
			{
				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|warmup retry|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), tick));
				var msqlUriWarmup = new Uri(new Uri("http://127.0.0.1:12382"), msqlUri.PathAndQuery);

				Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|starting async coldStart rq|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), msqlUriWarmup));
				HttpWebRequest req = (HttpWebRequest)WebRequest.Create(msqlUriWarmup);
				req.Proxy = Configuration.GetProxySettings();
				req.Method = "POST";
				req.ContentType = @"text/xml; charset=utf-8";
				req.Headers.Add(@"SOAPAction: ""http://cz.valvivex.com/IMSQLWcfInterface/Ping""");
				// Get the request stream.
				req.BeginGetRequestStream(
				(getRequestStreamAsyncResult) =>
				{
					try
					{
						using (var stream = req.EndGetRequestStream(getRequestStreamAsyncResult))
						{
							createPingRequest(stream);
						}

						req.BeginGetResponse((getResponseAsyncResult) =>
						{
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart rq async|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
							try
							{
								var resp = req.EndGetResponse(getResponseAsyncResult);
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart rq success|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
								resp.Close();
								warmupSuccessful = true;
							}
							catch (Exception ex)
							{
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart rq FAILED|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
								Trace.WriteLine(ex.ToString());
								req.Abort();
							}
						}, null);
					}
					catch (Exception ex)
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|coldStart (writing stream) rq FAILED|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
						Trace.WriteLine(ex.ToString());
					}

				}, null);
			})
			.Catch(Observable.Return(-1L))
			.Subscribe(
				(tick) =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+warmupSubjectSubscription.Subscribe|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), tick));
				},
				(ex) =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+warmupSubjectSubscription.ex|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), ex));
				}
				);

			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-StartWarmupTimer|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
		}


		/// <summary>
		/// Uvolní použité prostředky.
		/// </summary>
		/// <param name="disposing">Hodnota <b>true</b>, pokud se spravované prostředky mají uvolnit; v opačném případě se uvolní jenom nespravované prostředky.</param>
		protected override void Dispose(bool disposing)
		{
			// components is created during construction, so an explicit Dispose enters this
			// branch. The warm-up subscription, when set, is disposed and cleared so a repeated
			// Dispose skips it.
			if (disposing && (components != null))
			{
				if (warmupSubjectSubscription != null)
				{
					warmupSubjectSubscription.Dispose();
					warmupSubjectSubscription = null;
				}
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Designer component support

		private IContainer components = null;

		/// <summary>
		/// Nutná metoda pro podporu návrháře - neupravujte prosím obsah této metody v editoru kódu
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "EBooking1Service";
		}

		#endregion

	}
} // konec namespace valvivex.ebooking_1
