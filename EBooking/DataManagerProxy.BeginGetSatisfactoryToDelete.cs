/*
 * Client-side proxy methods that each pass a call to the same-named operation on base.Channel and
 * return its result unchanged. Most methods follow the same steps: write an entry trace line, set
 * the channel's OperationTimeout, make the call, write an exit trace line and return.
 * OperationTimeout is a property of the shared channel and keeps its value between calls, so every
 * channel-backed method sets its own timeout just before calling. The Begin methods return the
 * channel's IAsyncResult, except two generic ones that run a synchronous call on a Task. Trace
 * lines are written only when ssIntf.Enabled is true and follow the pattern
 * [DisplayName]|+name|timestamp|args on entry and |-name on exit.
 */
using System;

public partial class DataManagerProxy : System.ServiceModel.ClientBase<cz.valvivex.com.EBooking.IDataManagerServerAsync>, cz.valvivex.com.EBooking.IDataManagerServer, cz.valvivex.com.EBooking.IeMessageServer, cz.valvivex.com.EBooking.IDataManagerServerAsync, EBooking.EServices.IEservicesServer, EBooking.EServices.IHolidayServer {
	
	/// <summary>
	/// Starts the asynchronous to-do task query for the given calendars and optional date bounds.
	/// The returned IAsyncResult comes straight from the channel and is what the callback and the
	/// matching End call receive.
	/// </summary>
	public System.IAsyncResult BeginGetSatisfactoryToDoTasks(System.Guid[] calendars, System.Nullable<System.DateTime> startDate, System.Nullable<System.DateTime> endDate, System.AsyncCallback callback, object asyncState) {
		// A null calendar array is traced as an empty field instead of throwing. Otherwise the
		// Guids are joined with commas, so two calendars appear as "guid1,guid2". The array itself
		// goes to the channel unchanged, including when it is null.
		string log_array_str = (calendars != null ? string.Join(",", calendars) : string.Empty);
		// Null start or end dates format as empty fields, so an open range appears as consecutive
		// pipes. The format arguments are built even when tracing is off, because WriteLineIf only
		// decides whether to write.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, "BeginGetSatisfactoryToDoTasks", System.DateTime.Now.ToString("o"), log_array_str, startDate, endDate));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(10000.0));
		// The timeout set just above is DEFAULT_TIMEOUT_SEC plus a fixed 10000 ms, which is the
		// default raised by ten seconds. It stays on the channel until the next method replaces
		// it.
		System.IAsyncResult ar = base.Channel.BeginGetSatisfactoryToDoTasks(calendars, startDate, endDate, callback, asyncState);
		// The exit line is written as soon as the call has been started, not when the server
		// answers. It records the IAsyncResult object, not any result data.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginGetSatisfactoryToDoTasks", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	/// <summary>
	/// Starts the to-do query for a required date range. Unlike the variant above, both dates are
	/// non-nullable and no calendars are passed, and the timeout is DEFAULT_LONG_TIMEOUT_SEC with
	/// no extra time added.
	/// </summary>
	public System.IAsyncResult BeginGetToDoTasks(System.DateTime startDate, System.DateTime endDate, System.AsyncCallback callback, object asyncState) {
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}", ssIntf.DisplayName, "BeginGetToDoTasks", System.DateTime.Now.ToString("o"), startDate, endDate));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
		System.IAsyncResult ar = base.Channel.BeginGetToDoTasks(startDate, endDate, callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginGetToDoTasks", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	/// <summary>
	/// Starts the per-patient to-do query. includeInactive is forwarded unchanged and traced, and
	/// the timeout uses the DEFAULT_LONGER_TIMEOUT_SEC tier.
	/// </summary>
	public System.IAsyncResult BeginGetToDoTasksByPatient(int patId, bool includeInactive, System.AsyncCallback callback, object asyncState) {
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}", ssIntf.DisplayName, "BeginGetToDoTasksByPatient", System.DateTime.Now.ToString("o"), patId, includeInactive));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.IAsyncResult ar = base.Channel.BeginGetToDoTasksByPatient(patId, includeInactive, callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginGetToDoTasksByPatient", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	/// <summary>
	/// Starts loading the user configuration. It takes no input of its own, so the entry trace
	/// carries only the name and timestamp.
	/// </summary>
	public System.IAsyncResult BeginGetUserConfig(System.AsyncCallback callback, object asyncState) {
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "BeginGetUserConfig", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONG_TIMEOUT_SEC);
		System.IAsyncResult ar = base.Channel.BeginGetUserConfig(callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginGetUserConfig", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	public System.IAsyncResult BeginGetWorkingHours(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments, System.AsyncCallback callback, object asyncState) {
		// dateSegments must be non-null. string.Join<object> throws ArgumentNullException on null
		// before the channel is reached, and the timeout line below also reads Length. Segments
		// are joined with '^' using each element's ToString.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, "BeginGetWorkingHours", System.DateTime.Now.ToString("o"), string.Join<object>("^", dateSegments)));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC).Add(TimeSpan.FromMilliseconds(dateSegments.Length * DATA_RELATED_TIMEOUT_FACTOR_MS));
		// The timeout just above grows with the input: DEFAULT_LONGER_TIMEOUT_SEC seconds plus
		// dateSegments.Length × DATA_RELATED_TIMEOUT_FACTOR_MS milliseconds. For example, 4
		// segments give the base plus four factors, and an empty array gets the base alone.
		System.IAsyncResult ar = base.Channel.BeginGetWorkingHours(dateSegments, callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginGetWorkingHours", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	/// <summary>
	/// Starts the import of the XML data under the given user and computer name. This is the only
	/// method here whose timeout is a fixed literal of ten minutes rather than a named constant.
	/// </summary>
	public System.IAsyncResult BeginImportDataFromAIS(System.Xml.XmlElement g2Data, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState) {
		// clientId is forwarded but not traced. g2Data is passed to the formatter as the element
		// object itself, not as its OuterXml.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, "BeginImportDataFromAIS", System.DateTime.Now.ToString("o"), g2Data, aisUserId, compName));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromMinutes(10.0);
		System.IAsyncResult ar = base.Channel.BeginImportDataFromAIS(g2Data, aisUserId, compName, clientId, callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginImportDataFromAIS", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	/// <summary>
	/// No asynchronous channel operation stands behind this generic call. Instead, the synchronous
	/// InvokeXml runs on a Task, and that Task&lt;XmlDocument&gt; is returned as the IAsyncResult.
	/// </summary>
	public System.IAsyncResult BeginInvokeXml<Rq>(int userId, string function, Rq input, System.AsyncCallback callback, object asyncState) where Rq : class {
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, "BeginInvokeXml", System.DateTime.Now.ToString("o"), userId, function, input));
		// asyncState is passed to StartNew as the task's state, so the returned task's AsyncState
		// is the caller's state object, as the IAsyncResult pattern expects. The lambda's
		// parameter s is not read; the captured arguments are used instead.
		System.Threading.Tasks.Task<System.Xml.XmlDocument> task = System.Threading.Tasks.Task<System.Xml.XmlDocument>.Factory.StartNew((s) => {
				// Any exception from InvokeXml is held in the task rather than thrown here. It
				// surfaces when the task's result is read.
				System.Xml.XmlDocument ret = this.InvokeXml<Rq>(userId, function, input);
				// This line is traced under the name EndInvokeXml, from the worker thread, after
				// the call returns and with the resulting document. It is written only if
				// InvokeXml did not throw.
				System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, "EndInvokeXml", System.DateTime.Now.ToString("o"), userId, function, input, ret));
				return ret;
				}, asyncState);
		// The callback is chained as a continuation, so it runs after the task ends, whether it
		// succeeded, faulted or was canceled. It receives the task itself as its IAsyncResult. A
		// null callback simply means no continuation is added.
		if (callback != null) task.ContinueWith(t => callback(t));
		// This line is written right after scheduling. In the trace it can therefore come before
		// or after the EndInvokeXml line, depending on how quickly the worker finishes.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}|{4}|{5}|{6}", ssIntf.DisplayName, "BeginInvokeXml", System.DateTime.Now.ToString("o"), userId, function, input, task));
		return task;
	}
	
	/// <summary>
	/// Starts the appointment request operation named by Operation on an array of appointment XML
	/// elements. Neither argument is traced.
	/// </summary>
	public System.IAsyncResult BeginPerformAppointmentRequestOperation(string Operation, System.Xml.XmlElement[] AppointmentXmls, System.AsyncCallback callback, object asyncState) {
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "BeginPerformAppointmentRequestOperation", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.IAsyncResult ar = base.Channel.BeginPerformAppointmentRequestOperation(Operation, AppointmentXmls, callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "BeginPerformAppointmentRequestOperation", System.DateTime.Now.ToString("o"), ar));
		return ar;
	}
	
	/// <summary>
	/// This method creates/updates appointment(s) in the DB
	/// </summary>
	public System.IAsyncResult BeginSetAppointment(cz.valvivex.com.EBooking.Appointment app, cz.valvivex.com.EBooking.Appointment origApp, int aisUserId, string compName, string clientId, System.AsyncCallback callback, object asyncState) {
		// Sends both the new and the original appointment. Only the name and time are traced on
		// entry.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "BeginSetAppointment", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.IAsyncResult ar = base.Channel.BeginSetAppointment(app, origApp, aisUserId, compName, clientId, callback, asyncState);
		// This exit line carries no IAsyncResult, unlike most other Begin methods here.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "BeginSetAppointment", System.DateTime.Now.ToString("o")));
		return ar;
	}
	
	/// <summary>
	/// This method is for setting all config at once.
	/// </summary>
	public System.IAsyncResult BeginSetConfig(System.Xml.XmlElement config, string userId, string computerName, System.Xml.XmlElement originalConfig, System.AsyncCallback callback, object asyncState) {
		// Sends the whole configuration together with its original version. Neither XML element
		// nor the user and computer names are traced.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "BeginSetConfig", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.IAsyncResult ar = base.Channel.BeginSetConfig(config, userId, computerName, originalConfig, callback, asyncState);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "BeginSetConfig", System.DateTime.Now.ToString("o")));
		return ar;
	}
	
	/// <summary>
	/// Uses the same Task-based pattern as BeginInvokeXml, here for the synchronous StreamedInvoke,
	/// with Rs as the task's result type. There is no tracing, and no OperationTimeout is set here.
	/// </summary>
	public System.IAsyncResult BeginStreamedInvoke<Rq, Rs>(int userId, string function, Rq input, System.AsyncCallback callback, object asyncState) where Rq : class where Rs : class {
		System.Threading.Tasks.Task<Rs> task = System.Threading.Tasks.Task<Rs>.Factory.StartNew((s) => {
				return this.StreamedInvoke<Rq, Rs>(userId, function, input);
				}, asyncState);
		// As in BeginInvokeXml, the callback runs as a continuation after any kind of completion
		// and receives the task as its IAsyncResult.
		if (callback != null) task.ContinueWith(t => callback(t));
		return task;
	}
	
	/// <summary>
	/// This method is for marking an ActivityType as canceled.
	/// </summary>
	public void CancelActivityType(System.Guid actId, int aisUserId, string compName) {
		// Synchronous calls like this one block until the server replies or the timeout expires.
		// The exit trace is reached only when the call returns, so an entry line without a
		// matching exit line marks a call that threw.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, "CancelActivityType", System.DateTime.Now.ToString("o"), actId, aisUserId, compName));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.CancelActivityType(actId, aisUserId, compName);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "CancelActivityType", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method is for cancelling an appointment. Appointment can be in Da or in pending state.
	/// </summary>
	public void CancelAppointment(System.Guid AppointmentId, int aisUserId, string compName, string clientId) {
		// clientId is sent to the server but left out of the entry trace. This cancel uses the
		// longer timeout tier, while CancelActivityType uses the default one.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, "CancelAppointment", System.DateTime.Now.ToString("o"), AppointmentId, aisUserId, compName));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		base.Channel.CancelAppointment(AppointmentId, aisUserId, compName, clientId);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "CancelAppointment", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method is intended to mark appointment as 'Canceled'
	/// </summary>
	public void CancelG2Appointment(System.Guid AppointmentId, int aisUserId) {
		// Takes only the appointment id and user id, with no computer name or client id. It uses
		// the longer timeout tier.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}", ssIntf.DisplayName, "CancelG2Appointment", System.DateTime.Now.ToString("o"), AppointmentId, aisUserId));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		base.Channel.CancelG2Appointment(AppointmentId, aisUserId);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "CancelG2Appointment", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method checks if server is running normally and configured correctly (DB exists etc...) Use this before other calls to ensure the server's running
	/// </summary>
	public bool EvroVioConnectionTest() {
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "EvroVioConnectionTest", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		// The boolean answer is returned unchanged but is not written to the exit trace. If the
		// channel call fails, the failure comes back as an exception from this line, not as false.
		bool ret = base.Channel.EvroVioConnectionTest();
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "EvroVioConnectionTest", System.DateTime.Now.ToString("o")));
		return ret;
	}
	
	/// <summary>
	/// This method is for cleaning up the server cache on all appointments contained in given date segments so that subsequent request for these appointments will return correct returnt values. E.g. cancelled appointment and new one saved to DB
	/// </summary>
	public void ClearCachedAppsOnServer(cz.valvivex.com.EBooking.DateSegmentRef[] dateSegments) {
		// As with BeginGetWorkingHours, a null dateSegments throws in string.Join before any
		// request is sent. Here the timeout stays at the default tier and does not scale with the
		// number of segments.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, "ClearCachedAppsOnServer", System.DateTime.Now.ToString("o"), string.Join<object>("^", dateSegments)));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.ClearCachedAppsOnServer(dateSegments);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "ClearCachedAppsOnServer", System.DateTime.Now.ToString("o")));
	}
	
	public void ClickDocActivation(EbookingContract.ClickDoc.ClickDocEnvironment environment, System.Guid clientId, System.Guid clientSecret) {
		// Only the name and timestamp are traced. The environment and the two Guid arguments are
		// sent to the server but never written to the trace.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "ClickDocActivation", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.ClickDocActivation(environment, clientId, clientSecret);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "ClickDocActivation", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// Update data in clickdoc_tn_patients which is source table for ClickDoc patients data synchronization
	/// </summary>
	public void ClickDocPatientsRunUpdate() {
		// Takes no arguments and returns nothing. The server does the update, and this proxy waits
		// for it only up to DEFAULT_TIMEOUT_SEC.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "ClickDocPatientsRunUpdate", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.ClickDocPatientsRunUpdate();
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "ClickDocPatientsRunUpdate", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// Update data in clickdoc_tn_activities which is source table for ClickDoc correlators data synchronization
	/// </summary>
	public void ClickDocCorrelatorsRunUpdate() {
		// Has the same shape as the patients update: no arguments, the default timeout, and only
		// entry and exit timestamps in the trace.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "ClickDocCorrelatorsRunUpdate", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.ClickDocCorrelatorsRunUpdate();
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "ClickDocCorrelatorsRunUpdate", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// Store ClickDoc patients synchronization setup parameters to database
	/// </summary>
	public void ClickDocSetPatientsSync(EbookingContract.ClickDoc.ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem) {
		// The mode and the external-system string are forwarded but not traced.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "ClickDocSetPatientsSync", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.ClickDocSetPatientsSync(pats_sync_mode, pats_sync_extsystem);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "ClickDocSetPatientsSync", System.DateTime.Now.ToString("o")));
	}
	
	public System.Xml.XmlElement CommitCreateEsAppointments(System.Xml.XmlElement parameters) {
		// A null parameters element is traced as an empty field rather than dereferenced. The
		// element is still forwarded as it is, including when it is null.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, "CommitCreateEsAppointments", System.DateTime.Now.ToString("o"), (parameters != null ? parameters.OuterXml : "")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.Xml.XmlElement ret = base.Channel.CommitCreateEsAppointments(parameters);
		// The returned element is handed straight to the caller. The trace receives the object
		// itself, not its OuterXml.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "CommitCreateEsAppointments", System.DateTime.Now.ToString("o"), ret));
		return ret;
	}
	
	public System.Xml.XmlElement CommitDeleteEsAppointments(System.Xml.XmlElement parameters) {
		// Mirrors the create commit: OuterXml is traced only when parameters is non-null, the
		// longer timeout tier applies, and the reply element is returned unchanged.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, "CommitDeleteEsAppointments", System.DateTime.Now.ToString("o"), (parameters != null ? parameters.OuterXml : "")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.Xml.XmlElement ret = base.Channel.CommitDeleteEsAppointments(parameters);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "CommitDeleteEsAppointments", System.DateTime.Now.ToString("o"), ret));
		return ret;
	}
	
	/// <summary>
	/// This method actually commits appointment in pending state into the DB and removes the original pending record from the database
	/// </summary>
	public object CommitPendingAppointment(string appointmentUid, cz.valvivex.com.EBooking.OperationType operation, System.Xml.XmlElement appointmentXml, int aisUserId, string compName, string clientId) {
		// aisUserId, compName and clientId are sent but not traced. The result is typed object, so
		// callers cast it themselves.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, "CommitPendingAppointment", System.DateTime.Now.ToString("o"), appointmentUid, operation, appointmentXml));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		object ret = base.Channel.CommitPendingAppointment(appointmentUid, operation, appointmentXml, aisUserId, compName, clientId);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "CommitPendingAppointment", System.DateTime.Now.ToString("o"), ret));
		return ret;
	}
	
	public System.Xml.XmlElement CommitUpdateEsAppointment(System.Xml.XmlElement parameters) {
		// Follows the same pattern as the other commit methods, for a single update.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|{3}", ssIntf.DisplayName, "CommitUpdateEsAppointment", System.DateTime.Now.ToString("o"), (parameters != null ? parameters.OuterXml : "")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		System.Xml.XmlElement ret = base.Channel.CommitUpdateEsAppointment(parameters);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "CommitUpdateEsAppointment", System.DateTime.Now.ToString("o"), ret));
		return ret;
	}
	
	public cz.valvivex.com.EBooking.ValidationResponse CopyRuleDefinitionToAnotherRule(cz.valvivex.com.EBooking.CalendarWHDef originalCalendarDef, System.Guid whRuleFromId, System.Guid whRuleToId) {
		// Only the name and time are traced. The validation response is returned without being
		// inspected, so any failure it reports is for the caller to check.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "CopyRuleDefinitionToAnotherRule", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		cz.valvivex.com.EBooking.ValidationResponse ret = base.Channel.CopyRuleDefinitionToAnotherRule(originalCalendarDef, whRuleFromId, whRuleToId);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "CopyRuleDefinitionToAnotherRule", System.DateTime.Now.ToString("o")));
		return ret;
	}
	
	/// <summary>
	/// This method creates PDF file contents with given data according original documents (which are templates) saved in database
	/// </summary>
	public System.IO.Stream CreatePrintPDF(System.Xml.XmlElement dataDoc) {
		// Uses its own TIMEOUT_60_SEC tier instead of the default timeout constants.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "CreatePrintPDF", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(TIMEOUT_60_SEC);
		System.IO.Stream ret = base.Channel.CreatePrintPDF(dataDoc);
		// The exit trace records only whether a stream came back, so the stream is not read here.
		// Its position and disposal are left to the caller.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "CreatePrintPDF", System.DateTime.Now.ToString("o"), (ret != null)));
		return ret;
	}
	
	/// <summary>
	/// This method creates a new whRule or even a new calendar and whRule for the calendar (if needed) and returns whole ruleDef and stores it into the database
	/// </summary>
	public cz.valvivex.com.EBooking.WHRuleDef CreateWHRule(System.Guid calenidarID, string userID, System.DateTime startDate, cz.valvivex.com.EBooking.WHRuleType type) {
		// None of the four arguments is traced on entry. The exit line records only whether a rule
		// definition was returned.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}", ssIntf.DisplayName, "CreateWHRule", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		cz.valvivex.com.EBooking.WHRuleDef ret = base.Channel.CreateWHRule(calenidarID, userID, startDate, type);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|{3}", ssIntf.DisplayName, "CreateWHRule", System.DateTime.Now.ToString("o"), (ret != null)));
		return ret;
	}
	
	/// <summary>
	/// This method is for calendar group deletion. Group is specified with id, creation times and name.
	/// </summary>
	public void DeleteCalendarsGroup(cz.valvivex.com.EBooking.CalendarsGroup calendarsGroup) {
		// Both trace lines end with a trailing separator and carry no values. The group object is
		// forwarded as given.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeleteCalendarsGroup", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.DeleteCalendarsGroup(calendarsGroup);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}|", ssIntf.DisplayName, "DeleteCalendarsGroup", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method deletes activity template from the DB
	/// </summary>
	public void DeleteEsActivity(System.Guid esActivityID) {
		// Activity deletions (this one, DeleteGlobalActivity and DeleteUserActivity) use the
		// longer timeout tier. Note and template deletions use the default one.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeleteEsActivity", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		base.Channel.DeleteEsActivity(esActivityID);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "DeleteEsActivity", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method deletes GlobalActivity
	/// </summary>
	public void DeleteGlobalActivity(System.Guid globalActivityID) {
		// Forwards only the id, and nothing about the activity is traced.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeleteGlobalActivity", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		base.Channel.DeleteGlobalActivity(globalActivityID);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "DeleteGlobalActivity", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method is for notes deletion. Note is specified with date. Server will find it and delete it from DB
	/// </summary>
	public void DeleteNoteFromDb(System.DateTime date) {
		// The date alone identifies the note to delete, and the date itself is not traced.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeleteNoteFromDb", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.DeleteNoteFromDb(date);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "DeleteNoteFromDb", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method deletes patient note based on his id
	/// </summary>
	public void DeletePatientNote(string patientId) {
		// patientId is a string here, unlike the integer patId in BeginGetToDoTasksByPatient. It
		// is forwarded without any check.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeletePatientNote", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.DeletePatientNote(patientId);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "DeletePatientNote", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method deletes print template in a db
	/// </summary>
	public void DeletePrintTemplate(System.Guid templateid) {
		// Uses the default timeout tier, with only the name and time traced.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeletePrintTemplate", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_TIMEOUT_SEC);
		base.Channel.DeletePrintTemplate(templateid);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "DeletePrintTemplate", System.DateTime.Now.ToString("o")));
	}
	
	/// <summary>
	/// This method deletes aciptViewActivityType - from a db....ipt.aciptViewActivity is nothing but a view on a aciptActivities
	/// </summary>
	public void DeleteUserActivity(System.Guid activityID) {
		// Uses the longer timeout tier, matching the other activity deletions.
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+{1}|{2}|", ssIntf.DisplayName, "DeleteUserActivity", System.DateTime.Now.ToString("o")));
		((System.ServiceModel.IClientChannel)this.Channel).OperationTimeout = TimeSpan.FromSeconds(DEFAULT_LONGER_TIMEOUT_SEC);
		base.Channel.DeleteUserActivity(activityID);
		System.Diagnostics.Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-{1}|{2}", ssIntf.DisplayName, "DeleteUserActivity", System.DateTime.Now.ToString("o")));
	}
}
