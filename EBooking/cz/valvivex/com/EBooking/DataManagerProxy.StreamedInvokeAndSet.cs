/*
 * Client-side proxy for the data manager service. Most methods wrap a call on the WCF channel of a
 * `ClientBase`. Each wrapper writes a "+Name" trace line, sets `OperationTimeout` on the shared
 * channel, forwards its arguments unchanged and then writes a "-Name" trace line. The timeout is a
 * property of the channel that stays in force across calls, so each wrapper sets it again right
 * before its own call. `StreamedInvoke` does not use WCF. It builds an HTTP POST to a REST path
 * derived from the same endpoint address. It then serializes a `CallRequest` envelope with
 * `DataContractSerializer` and reads the reply with the same serializer.
 */
using cz.valvivex.com.EBooking;
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.Runtime.Serialization;
	using System.Security;
	using System.Xml;
	using System.Diagnostics;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Linq;
    using System.Configuration;
    using EbookingContract;

    /// <summary>
    /// DataManagerProxy
    /// </summary>
	public partial class DataManagerProxy :
		System.ServiceModel.ClientBase<IDataManagerServerAsync>,
		IDataManagerServer
	{
		private static Guid aisDbId = Guid.Empty;

		/// <summary>
		/// Switch named after the lower-cased class name, with a default value of "1". The
		/// interface trace is therefore on unless configuration turns it off. Every "+"/"-" trace
		/// line in this class is gated by it, and its `DisplayName` opens each of those lines.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch( typeof( DataManagerProxy ).Name.ToLowerInvariant(),
			"Protokoluje rozhranni " + typeof( DataManagerProxy ).ToString(), "1" );

		/// <summary>
		/// Companion switch whose name adds "Data" to the same lower-cased class name. Its default
		/// value of "0" leaves it off unless configuration enables it.
		/// </summary>
		private static BooleanSwitch ssIntfData = new BooleanSwitch( typeof( DataManagerProxy ).Name.ToLowerInvariant() + "Data",
			"Protokoluje rozhranni " + typeof( DataManagerProxy ).ToString() + " Data", "0" );

		/// <summary>
		/// Sends `input` to the service as a REST call and returns the deserialized reply. The call
		/// has five steps: derive the URL, wrap the payload with caller context, choose the proxy,
		/// set method and headers, write the body, then read the response as `Rs`. HTTP failures
		/// are traced and rethrown. `result` is null when the response has no stream or its root
		/// object is not an `Rs`.
		/// </summary>
		public Rs StreamedInvoke<Rq, Rs> (Int32 userId, string function, Rq input) where Rq : class where Rs: class
		{
            // The payload is traced through its `ToString()` in the interpolated string. Only
            // `typeof` names and `userId` are guaranteed meaningful.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+StreamedInvoke|{DateTime.Now.ToString("o")}|{typeof(Rq).Name}|{typeof(Rs).Name}|{userId}|{function}|{input}");
            // A trailing slash is trimmed before the suffix is added. An endpoint ending in
            // ".../svc/" and one ending in ".../svc" both yield ".../svc/rest/invokes1", with no
            // doubled slash.
            string restUrl = Endpoint.Address.Uri.AbsoluteUri.TrimEnd('/') + "/rest/invokes1";
            Trace.WriteLineIf(ssIntf.Enabled, $"restUrl|{restUrl}");
            Rs result = null;
            // The envelope carries the local machine name and the caller's user id in its context,
            // next to the payload. It is serialized only when `input` is not null.
            var request = new CallRequest<Rq>();
            request.Context = new CallContext();
            request.Context.ComputerName = Environment.MachineName;
            request.Payload = input;
            request.Context.UserId = userId;

            var webRequest = (HttpWebRequest)WebRequest.Create(restUrl);

            // A missing, blank or "0" setting sends the request without any proxy. Any other value
            // selects the system default proxy; the setting's text is never used as a proxy
            // address.
            string proxy = ConfigurationManager.AppSettings["proxy"];
            // pouzit default Windows proxy ?
            if (string.IsNullOrWhiteSpace(proxy) || "0".Equals(proxy))
            {
                webRequest.Proxy = null;
            }
            else
            {
                webRequest.Proxy = WebRequest.DefaultWebProxy;
            }

            // The body is XML written by `DataContractSerializer`. The URL is the same for every
            // function, so the `SOAPAction` header is the only place the requested function name
            // travels.
            webRequest.Method = "POST";
            webRequest.ContentType = "application/xml";   // under Mono the server's REST endpoint fails on a request without one
            webRequest.Headers.Add("SOAPAction", function);
            // If the endpoint carries a `HeaderAddingClientBehavior`, it adds its headers for the
            // endpoint's absolute path; without one, the null-conditional call adds nothing. This
            // must happen before `GetRequestStream`, because `HttpWebRequest` does not accept
            // header changes once the body stream has been opened.
            Endpoint.Behaviors.Find<valvivex.lib.service.HeaderAddingClientBehavior>()?.AddHeaders(webRequest.Headers, Endpoint.Address.Uri.AbsolutePath);
            // When `input` is null, nothing is written, and the POST goes out with no body and no
            // caller context.
            if (input != null) {
                using (var requestStream = webRequest.GetRequestStream()) {
                    // The serializer is built for the closed generic type `CallRequest<Rq>`. The
                    // root element therefore matches the envelope type, not `Rq` alone.
                    var ser = new DataContractSerializer(typeof(CallRequest<Rq>));
                    ser.WriteObject(requestStream, request);
                }
            }

            WebResponse response;

            try {
                // For an HTTP error status, `HttpWebRequest` throws a `WebException` instead of
                // returning a response.
                response = webRequest.GetResponse();
            } catch (WebException i)
            {
                // A server error body is read in full, decoded as UTF-8 and written to the trace
                // without checking the switch. It is therefore always emitted when listeners
                // exist. The `using` disposes the error response before the rethrow.
                if (i.Response != null)
                {
                    using (i.Response)
                    if (i.Response.GetResponseStream() is Stream error)
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            error.CopyTo(memoryStream);
                            string text = System.Text.Encoding.UTF8.GetString(memoryStream.ToArray());
                            Trace.WriteLine("ERR MSG");
                            Trace.WriteLine(text);
                        }
                    }
                }
                // A bare `throw` rethrows the original `WebException` with its stack trace.
                // Callers see the HTTP failure, not a wrapped exception.
                throw;
            }

            using (response) {
                var responseStream = response.GetResponseStream();
                if (responseStream != null) {
                    // The reply is read with a serializer for `Rs` itself, not for an envelope.
                    // The `as` cast turns a root object of another type into null instead of
                    // throwing.
                    var serReader = new DataContractSerializer(typeof(Rs));
                    result = serReader.ReadObject(responseStream) as Rs;
                }
            }

            // `result?.GetType()` keeps the exit trace from failing when the reply was empty or
            // not an `Rs`.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-StreamedInvoke|{DateTime.Now.ToString("o")}|{result?.GetType().Name}|{result}");

            return result;
		}

		#region IDataManagerServer Members

		/// <summary>
		/// Forwards the day note with the default timeout and returns nothing from the service.
		/// </summary>
		public void SaveNoteToDb( DayNote dayNote )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SaveNoteToDb|{DateTime.Now.ToString("o")}|");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SaveNoteToDb(dayNote);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SaveNoteToDb|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Sends both the edited and the original activity type, together with the user id and
		/// computer name, so the service receives both states in one call.
		/// </summary>
		public void SetActivityType( ActivityType act, ActivityType origAct, Int32 aisUserId, String compName )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetActivityType|{DateTime.Now.ToString("o")}|{act}|{origAct}|{aisUserId}|{compName}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetActivityType(act, origAct, aisUserId, compName);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetActivityType|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Uses the longer timeout. `clientId` is forwarded to the service but left out of the
        /// entry trace line.
        /// </summary>
        public void SetAppointment( Appointment app, Appointment origApp, Int32 aisUserId, String compName, String clientId )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointment|{DateTime.Now.ToString("o")}|{app}|{origApp}|{aisUserId}|{compName}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetAppointment(app, origApp, aisUserId, compName, clientId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointment|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Queues an appointment through the channel under the longer timeout; only the appointment
        /// is traced.
        /// </summary>
        public void SetAppointmentToQueue( Appointment app )
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetAppointmentToQueue|{DateTime.Now.ToString("o")}|{app}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
            Channel.SetAppointmentToQueue(app);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetAppointmentToQueue|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// `Calendar` is fully qualified because `System.Globalization`, imported above, also
        /// declares a `Calendar` type.
        /// </summary>
        public void SetCalendar( cz.valvivex.com.EBooking.Calendar calen, cz.valvivex.com.EBooking.Calendar origCalen, Int32 aisUserId, String compName )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCalendar|{DateTime.Now.ToString("o")}|");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetCalendar(calen, origCalen, aisUserId, compName);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetCalendar|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Passes the new and the original group with user and computer, under the default timeout;
		/// no argument values are traced.
		/// </summary>
		public void SetCalendarsGroup( CalendarsGroup calendarsGroup, CalendarsGroup origCalendarsGroup,
                                                                    Int32 aisUserId, String compName )
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCalendarsGroup|{DateTime.Now.ToString("o")}|");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetCalendarsGroup(calendarsGroup, origCalendarsGroup, aisUserId, compName);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetCalendarsGroup|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Category lists go out whole, new and original, under the longer timeout.
		/// </summary>
		public void SetCategories( List<Category> categories, List<Category> origCategs, Int32 aisUserId, String compName )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetCategories|{DateTime.Now.ToString("o")}|");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetCategories(categories, origCategs, aisUserId, compName);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetCategories|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Forwards the definition under the default timeout.
		/// </summary>
		public void SetClickDocActivity( ClickDocActivityDef clickDocActivity )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetClickDocActivity|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetClickDocActivity(clickDocActivity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetClickDocActivity|{DateTime.Now.ToString("o")}");
        }


		/// <summary>
		/// Ulozi nastaveni pro uzivatele a pocitac
		/// </summary>
		/// <param name="config"></param>
		/// <param name="userId"></param>
		/// <param name="computerName"></param>
		/// <param name="originalConfig"></param>
		/// <returns></returns>
		public object SetConfig( XmlElement config, String userId, String computerName, XmlElement originalConfig = null )
		{
            // A null `config` is traced as an empty string; otherwise its full `OuterXml` is
            // logged. `originalConfig` defaults to null and is forwarded as given.
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetConfig|{DateTime.Now.ToString("o")}|{( config == null ? string.Empty : config.OuterXml )}|{userId}|{computerName}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			var result = Channel.SetConfig(config, userId, computerName, originalConfig);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetConfig|{DateTime.Now.ToString("o")}|{result}");
            return result;
		}

        public XmlElement SetConfigPart(ConfigPart[] confPart)
        {
            // The interpolated trace argument is built even when the switch is off. `confPart`
            // must therefore be non-null, with each element non-null, or `Select` throws before
            // the service is called. Sub-elements are joined with " * ", so parts "a" and "b"
            // trace as "a * b".
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetConfigPart|{DateTime.Now.ToString("o")}|{string.Join(" * ", confPart.Select(x => x.SubElement).ToArray())}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
            // Returns the `XmlElement` that the service sends back for the applied parts.
            var i = Channel.SetConfigPart(confPart);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetConfigPart|{DateTime.Now.ToString("o")}");
            return i;
        }

        public void SetEsActivity( EsActivityDef esActivity )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEsActivity|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetEsActivity(esActivity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEsActivity|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Uses a fixed 15-second timeout written inline rather than one of the shared timeout
        /// constants.
        /// </summary>
        public void SetEvent(EventData payload)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEvent|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( 15 );
            Channel.SetEvent(payload);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEvent|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// The batch form sends the whole array in one call under `DEFAULT_LONG_TIMEOUT_SEC`.
        /// </summary>
        public void SetEvents(EventData[] payload)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetEvents|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONG_TIMEOUT_SEC );
            Channel.SetEvents(payload);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetEvents|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Global activity definitions are sent under the longer timeout.
        /// </summary>
        public void SetGlobalActivity( GlobalActivityDef activity )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetGlobalActivity|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetGlobalActivity(activity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetGlobalActivity|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Forwards the patient note under the default timeout without tracing its content.
        /// </summary>
        public void SetPatientNote(PatientNote patNote)
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPatientNote|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetPatientNote(patNote);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPatientNote|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// The two flags are passed through untouched to the service, which decides what to store
        /// from them.
        /// </summary>
        public void SetPrintTemplate( PrintTemplate template, Boolean setTemplate, Boolean setFavourites )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPrintTemplate|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetPrintTemplate(template, setTemplate, setFavourites);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPrintTemplate|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Forwards a property name and value pair under the default timeout.
		/// </summary>
		public void SetPropertyValueInManifest( String propertyName, String value )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetPropertyValueInManifest|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetPropertyValueInManifest(propertyName, value);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetPropertyValueInManifest|{DateTime.Now.ToString("o")}");
        }

        public void SetToDoTask( ToDoTask toDoTask )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetToDoTasks|{DateTime.Now.ToString("o")}|{toDoTask.ToString()}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetToDoTask(toDoTask);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetToDoTasks|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Approves by appointment id under `DEFAULT_LONG_TIMEOUT_SEC`; `clientId` is forwarded but
        /// not traced.
        /// </summary>
        public void AcceptClickDocAppForApproval(Guid appId, Int32 aisUserId, String compName, String clientId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+AcceptClickDocAppForApproval|{DateTime.Now.ToString("o")}|{appId}|{aisUserId}|{compName}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONG_TIMEOUT_SEC );
			Channel.AcceptClickDocAppForApproval(appId, aisUserId, compName, clientId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-AcceptClickDocAppForApproval|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Same timeout and tracing as the accept call. The rejection `reason` is sent to the
        /// service but not written to the trace.
        /// </summary>
        public void RejectClickDocAppForApproval(Guid appId, String reason, Int32 aisUserId, String compName, String clientId)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+RejectClickDocAppForApproval|{DateTime.Now.ToString("o")}|{appId}|{aisUserId}|{compName}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONG_TIMEOUT_SEC );
			Channel.RejectClickDocAppForApproval(appId, reason, aisUserId, compName, clientId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-RejectClickDocAppForApproval|{DateTime.Now.ToString("o")}");
        }

        public void SetUserActivity( UserActivityDef uadefs )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserActivity|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetUserActivity(uadefs);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserActivity|{DateTime.Now.ToString("o")}");
        }

        /// <summary>
        /// Returns the activity group that the service sends back, not the object that was passed
        /// in.
        /// </summary>
        public ActivityGroup SetUserActivityGroup( ActivityGroup userActivity )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserActivityGroup|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			var result = Channel.SetUserActivityGroup(userActivity);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserActivityGroup|{DateTime.Now.ToString("o")}");
            return result;
        }

        /// <summary>
        /// Sends the avatar definition under the default timeout.
        /// </summary>
        public void SetUserAvatar( AvatarDef avatarDef)
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserAvatar|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetUserAvatar(avatarDef);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserAvatar|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// The user id is a `String` here, while most other wrappers take an `Int32`; it is passed
		/// through without conversion.
		/// </summary>
		public void SetUserPermissions( String aisUserId, UserPermissions perm )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserPermissions|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
			Channel.SetUserPermissions(aisUserId, perm);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserPermissions|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// As with the to-do task, `userinfo.ToString()` is evaluated on every call, so `userinfo`
		/// must not be null.
		/// </summary>
		public void SetUserWHInfo( UserWHInfoDef userinfo )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetUserWHInfo|{DateTime.Now.ToString("o")}|{userinfo.ToString()}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetUserWHInfo(userinfo);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetUserWHInfo|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Exceptions to working hours are forwarded under the longer timeout.
		/// </summary>
		public void SetWHException( WHExceptionDef whexception )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetWHException|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetWHException(whexception);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetWHException|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Returns the service's `ValidationResponse` for the rule update as received, without
		/// inspecting it.
		/// </summary>
		public ValidationResponse SetWHRule( CalendarWHDef originalCalendarDef, WHRuleDef whRuleToUpdate )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetWHRule|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			var result = Channel.SetWHRule(originalCalendarDef, whRuleToUpdate);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetWHRule|{DateTime.Now.ToString("o")}");
            return result;
        }

		/// <summary>
		/// Sends the new and original segment lists with user, computer and client id under the
		/// longer timeout.
		/// </summary>
		public void SetWorkingHoursDefs( List<TimeSegmentDef> listDefs, List<TimeSegmentDef> origListDefs,
                                                                    Int32 aisUserId, String compName, String clientId )
                {
                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetWorkingHoursDefs|{DateTime.Now.ToString("o")}|");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			Channel.SetWorkingHoursDefs(listDefs, origListDefs, aisUserId, compName, clientId);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetWorkingHoursDefs|{DateTime.Now.ToString("o")}");
        }

		/// <summary>
		/// Takes the original definition and a candidate definition along with the rule, and
		/// returns the service's validation result unchanged.
		/// </summary>
		public ValidationResponse ValidateWHRule( CalendarWHDef originalCalendarDef, CalendarWHDef calendarDefForValidation, WHRuleDef whRuleToUpdate )
		{
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+ValidateWHRule|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_LONGER_TIMEOUT_SEC );
			var result = Channel.ValidateWHRule(originalCalendarDef, calendarDefForValidation, whRuleToUpdate);
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-ValidateWHRule|{DateTime.Now.ToString("o")}");
            return result;
        }

        /// <summary>
        /// The exit trace logs only the number of ids returned, with a null array logged as 0; the
        /// array itself is returned as received.
        /// </summary>
        public Guid[] GetSmsForStatusCheckOnClient()
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+GetSmsForStatusCheckOnClient|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
            var guid = Channel.GetSmsForStatusCheckOnClient();
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-GetSmsForStatusCheckOnClient|{DateTime.Now.ToString("o")}|{guid?.Length ?? 0}");
            return guid;
        }

        /// <summary>
        /// Forwards the status XML under the default timeout without tracing its content.
        /// </summary>
        public void SetSmsStatusesOnClient( XmlElement smsDataXml)
        {
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|+SetSmsStatusesOnClient|{DateTime.Now.ToString("o")}");
            ( Channel as System.ServiceModel.IClientChannel ).OperationTimeout = TimeSpan.FromSeconds( DEFAULT_TIMEOUT_SEC );
            Channel.SetSmsStatusesOnClient( smsDataXml );
            Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|-SetSmsStatusesOnClient|{DateTime.Now.ToString("o")}");
        }

        #endregion
    }


