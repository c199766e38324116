/*
 * Keeps the view-model state for the E-Services button and panel on top of a shared core. It polls
 * the parent for pending-appointment results and sends user-chosen appointment operations to the
 * parent. After construction, Init(dispatcher) starts two Rx pipelines: a timer that fetches
 * server results, and a subject fed by PerformAppointmentRequestOperation that runs operations.
 * When a server result reports an error, the timer pipeline retries through a remote call before
 * passing it on. Both pipelines deliver on the dispatcher, where they update
 * appointmentRequestCatalog, the error arrays and the bound collection, then raise PropertyChanged
 * and emit date segments on RefreshCalenControlDates. Dispose ends both subscriptions and detaches
 * the handler that forwards core property changes.
 */
using valvivex.lib;
using cz.valvivex.com.EBooking;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Xml;
using System.Windows;
using System.Collections.ObjectModel;
using System.Reactive.Subjects;
using System.Reactive.Linq;

namespace EBooking.EServices
{
	/// <summary>
	/// Members that read the shared core check it for null first and fall back to empty, Unknown or
	/// no-op results, so the object stays usable without a core; the panel open flag itself is held
	/// by parent.
	/// </summary>
	public class EservicesModelServer : INotifyPropertyChanged, IAppointmentRequestOperation, IDisposable, ICreateEsTestWindowModel, IEservicesModel
	{
		#region IEservicesModel Members
		/// <summary>
		/// Idenifikátory kalendářů, ve kterých se změnily objednávky. Využiváno k aktualizaci ve frontendu.
		/// </summary>
		public IEnumerable<Guid> AffectedEbookingCalendars
		{
			get
			{
				// The query is lazy, so it is evaluated against the bound collection each time it
				// is enumerated. A listener reading it after the AffectedEbookingCalendars
				// notification sees the current models, and two models on the same calendar yield
				// one id.
				return (core != null)
					? (from a in AppointmentRequestOperationModels
					   where a.Request.EbookingCalendarId != null
					   select a.Request.EbookingCalendarId.Value).Distinct()
					: new Guid[0];
			}
		}

		/// <summary>
		/// The bound collection is updated in place from the catalog rather than replaced, so
		/// bindings to the property keep working; it is cleared when there is no core.
		/// </summary>
		ObservableCollection<AppointmentRequestOperationModel> appointmentRequestOperationModels
			= new ObservableCollection<AppointmentRequestOperationModel>();
		public ObservableCollection<AppointmentRequestOperationModel> AppointmentRequestOperationModels
		{
			get { return appointmentRequestOperationModels; }
		}

		#region CalendarSynchroButton
		/// Tooltip tisSynchroCalendarAction pro error
		public FlowDocument CalendarSynchroButtonTooltip
		{
			get
			{
				FlowDocument result = null;
				if (core != null)
				{
					result = core.CalendarSynchroButtonTooltip;
				}
				return result;
			}
		}

		/// <summary>
		/// Zda bude tlačítko Synchronizace kalendáře viditelné.
		/// </summary>
		public Visibility CalendarSynchroButtonVisibility
		{
			// Visibility follows the tooltip: the button shows only when the core supplies an
			// error tooltip, and it is collapsed whenever there is no core.
			get { return (CalendarSynchroButtonTooltip == null) ? Visibility.Collapsed : Visibility.Visible; }
		}
		#endregion

		#region ESButton
		/// <summary>
		/// Tooltip pro E-Services tlačítko.
		/// </summary>
		public string ESButtonTooltip
		{
			get { return (core != null) ? core.ESButtonTooltip : string.Empty; }
			// Assignments are ignored; the getter reads from the core.
			set { }
		}
		/// <summary>
		/// Zda bude tlačítko E-Services viditelné.
		/// </summary>
		public Visibility ESButtonVisibility
		{
			// Nabídneme vždy e-services panel, aby si mohl uživatel zjistit, proč jsou chyby v kalendářích.
			get { return Visibility.Visible; }

		}
		#endregion

		/// <summary>
		/// Errors from the last operation commit; they are set in the operation subscriber and
		/// reset to null after an operation whose reply lists none.
		/// </summary>
		IEservicesError[] eservicesCommitErrors;

		/// <summary>
		/// Chyby získané při stahování čekajících objednávek.
		/// </summary>
		IEservicesError[] eservicesErrors;

		/// <summary>
		/// Chyby pro zobrazení v E-Services tlačítku a panelu.
		/// </summary>
		public IEservicesError[] EservicesErrors
		{
			get
			{
				// A null array counts as empty, and Union drops items that compare equal, so two
				// download errors and one distinct commit error give three items.
				return (eservicesErrors ?? new IEservicesError[0]).Union(eservicesCommitErrors ?? new IEservicesError[0]).ToArray();
			}
		}
		/// <summary>
		/// Zda panel s objednávkami je viditelný.
		/// </summary>
		public Visibility EsPanelVisibility
		{
			get
			{
				Visibility result = Visibility.Collapsed;
				// The panel state is owned by parent, so this only reads it; code that changes the
				// flag must raise EsPanelVisibility itself, as EsButtonClick and
				// CloseEsPanelIfOpened do.
				if (parent.IsEsPanelOpen)
				{
					result = Visibility.Visible;
				}
				return result;
			}
		}

		/// <summary>
		/// Otevření externího okna pro otestování E-services API.
		/// </summary>
		public EsTester.EsTestWindowModel CreateEsTesterModel()
		{
            return (core != null) ? core.CreateEsTesterModel() : null;
		}
		#endregion

		#region EservicesModelServer Members
		AppointmentRequestCatalog appointmentRequestCatalog; // uložné místo rozdělení AppointmentRequestOperationModels na dvě skupiny: potvrzené a čekající
		EservicesModelCore core;
		PropertyChangedEventHandler corePropertyChangedHandler;

		/// <summary>
		/// The notification is raised only when the panel was actually open, so a repeated call
		/// does nothing.
		/// </summary>
		public void CloseEsPanelIfOpened()
		{
			if (parent.IsEsPanelOpen)
			{
				parent.IsEsPanelOpen = false;
                if (PropertyChanged != null)
			    {
				    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("EsPanelVisibility"));
			    }
			}
		}

        /// <summary>
        /// Zda existuje nějaký neukončený požadavek z brokera.
        /// </summary>
        public bool IsPendingAppointment
        {
            // Reads the catalog's count and does not depend on whether a core is present.
            get { return appointmentRequestCatalog.AppointmentRequestOperationModelsCount > 0; }
        }

		/// <summary>
		/// Zda je aspoň jedna chyba z E-Services.
		/// </summary>
		public bool IsError
		{
			get
			{
				// The middle test is the same condition that makes the calendar synchronisation
				// button visible.
				return ((eservicesErrors != null) && (eservicesErrors.Length > 0))
					|| ((core != null) && (CalendarSynchroButtonTooltip != null))
					|| ((eservicesCommitErrors != null) && (eservicesCommitErrors.Length > 0));
			}
		}

		#endregion
		/// <summary>
		/// Feeds the operation pipeline started in Init; a Subject with no subscriber drops values,
		/// so operations pushed before Init are lost.
		/// </summary>
		readonly Subject<AppointmentRequestOperation> processObserver = new Subject<AppointmentRequestOperation>();
		IDisposable processClickSubscription;

        public void PerformAppointmentRequestOperation(AppointmentRequestOperation appointmentRequestOperation)
        {
			processObserver.OnNext(appointmentRequestOperation);
        }

		/// <summary>
		/// Emits once for each receipt committed without errors, after the bound collection has
		/// been updated.
		/// </summary>
		private readonly Subject<object> pendingAppsButtonClicked = new Subject<object>();
		public IObservable<object> PendingAppsButtonClickedObservable
		{
			get { return pendingAppsButtonClicked; }
		}

		/// <summary>
		/// Hlášení způsobu aktualizace aplikace.
		/// </summary>
		/// <returns>Způsob aktualizace nebo Unknown, pokud není k dispozici jádro E-Services.</returns>
		public UploadedConfigurationOutOfDateStatus UploadedConfigurationOutOfDateStatus
		{
			get
			{
				UploadedConfigurationOutOfDateStatus result = UploadedConfigurationOutOfDateStatus.Unknown;
				if (core != null)
				{
					result = core.UploadedConfigurationOutOfDateStatus;
				}
				return result;
			}
		}

        public EservicesModelServer(EservicesModelCore eservicesModelCoreShared, IEservicesServerModelParent parent)
		{
			this.parent = parent;
			// The catalog is created even without a core, so IsPendingAppointment and the poll
			// subscriber can use it unconditionally.
			appointmentRequestCatalog = new AppointmentRequestCatalog(this);
            core = eservicesModelCoreShared;
            if (core != null)
            {
                // The handler is kept in a field so that Dispose can detach exactly this delegate
                // from the shared core.
                core.PropertyChanged += corePropertyChangedHandler = (s, e) =>
                {
                    if (this.PropertyChanged != null && e != null)
                    {
                        // Each core change is re-raised under the same name, so bindings to
                        // members that merely delegate to the core refresh without extra code.
                        this.PropertyChanged(this, new PropertyChangedEventArgs(e.PropertyName));
                    }
					// UntilDateInCloud also affects members computed here from the core, so their
					// names are raised as well.
					if (e.PropertyName == "UntilDateInCloud")
					{
						if (this.PropertyChanged != null && e != null)
						{
							this.PropertyChanged(this, new PropertyChangedEventArgs("UploadedConfigurationOutOfDateStatus"));
							this.PropertyChanged(this, new PropertyChangedEventArgs("IsError"));
							this.PropertyChanged(this, new PropertyChangedEventArgs("CalendarSynchroButtonVisibility"));
							this.PropertyChanged(this, new PropertyChangedEventArgs("CalendarSynchroButtonTooltip"));
						}
					}
				};
            }
		}

		/// <summary>
		/// Požadavek na aktualizaci zobrazeného poětu kalendářů.
		/// </summary>
		private readonly Subject<IEnumerable<DateSegmentRef>> refreshCalenControlDates = new Subject<IEnumerable<DateSegmentRef>>();
		/// <summary>
		/// Požadavek na aktualizaci zobrazeného poětu kalendářů.
		/// </summary>
		public IObservable<IEnumerable<DateSegmentRef>> RefreshCalenControlDates
		{
			// Emits date segments whose calendar display must be refreshed. It fires from the poll
			// when the server result lists affected segments, and after each operation that
			// commits without errors.
			get { return refreshCalenControlDates; }
		}

		IDisposable getPendingAppointmentsSubscription;

		/// <summary>
		/// Consulted before broker operations are handed to the core; an operation it already
		/// reports is only logged.
		/// </summary>
		SynchroOperationsCache synchroOperationsCache = new SynchroOperationsCache();
		const int CALENDARDEFINITION_SYNCHRONIZATION_REFRESH_NEEDED_DAYS = 182;
         const int CALENDARDEFINITION_SYNCHRONIZATION_URGENT_REFRESH_NEEDED_DAYS = 91;


        /// <summary>
        /// Works when called before Init or more than once, since each resource is checked and then
        /// set to null.
        /// </summary>
        public void Dispose() 
        {
			if (processClickSubscription != null)
			{
				processClickSubscription.Dispose();
				processClickSubscription = null;
			}
			if (getPendingAppointmentsSubscription != null)
			{
				getPendingAppointmentsSubscription.Dispose();
				getPendingAppointmentsSubscription = null;
			}
			if (core != null && corePropertyChangedHandler != null)
			{
				core.PropertyChanged -= corePropertyChangedHandler;
				corePropertyChangedHandler = null;
			}
		}

		IEservicesServerModelParent parent;

		public void EnqueueG2OpenPatientDataRequest(string g2PatientId)
		{
			this.parent.EnqueueG2OpenPatientDataRequest(g2PatientId);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Toggles the open flag held by parent and then raises EsPanelVisibility so that the panel
		/// binding follows.
		/// </summary>
		public void EsButtonClick()
		{
			if (!parent.IsEsPanelOpen)
			{
				parent.IsEsPanelOpen = true;
			}
			else
			{
				parent.IsEsPanelOpen = false;
			}

            if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("EsPanelVisibility"));
			}
		}

        public void FocusSelectedAppointment(AppointmentRequest appointmentUid)
        {
            if (core != null)
            {
                core.FocusSelectedAppointment(appointmentUid);
            }
        }

        public IObservable<AppointmentRequest> FocusAppoinment
        {
            get
            {
                // Without a core the stream completes at once without items.
                return (core != null) ? core.FocusAppoinment : Observable.Empty<AppointmentRequest>();
            }
        }

		ISubject<DateTime> untilDateInCloudReceivedObservable = new Subject<DateTime>();

		/// <summary>
		/// Must be called once after construction. The dispatcher is where both pipelines deliver
		/// their results, so the state changes and notifications in the subscribers happen on that
		/// thread.
		/// </summary>
		public void Init(System.Windows.Threading.Dispatcher dispatcher)
		{
			Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|Observable.getPendingAppointments|{1}|per:{2}s|thr:{3}s", ssIntf.DisplayName, DateTime.Now.ToString("o"), 10, 5));
			// Interval ticks every 10 seconds, and Throttle forwards a tick only after 5 quiet
			// seconds, so each tick passes 5 seconds late. The first poll therefore starts about
			// 15 seconds after Init and later ones follow about every 10 seconds.
			getPendingAppointmentsSubscription = 
				Observable.Interval(TimeSpan.FromSeconds(10))
				.Throttle(TimeSpan.FromSeconds(5))
				.Do(tick =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|getPendingAppointmentsSubscription.Tick|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), tick));
				})
				.SelectMany(dummy => Observable.Defer(() => parent.GetPendingAppointmentsServerResultObservable()).Catch(Observable.Empty<GetPendingAppointmentsServerResult>()))
				.Do(serverResult =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|getPendingAppointmentsSubscription.serverResult|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), serverResult));
				})
				.SelectMany(serverResult =>
				{
					Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|before client getPendingAppointmentRequests upload|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), (core != null) ? core.Uid : null, (core != null) ? (object)core.Cli.IsVitaXConnected : null, serverResult.IsGetPendingAppointmentsError));
					// The remote retry runs only when the core exists, its Uid is not blank, Cli
					// reports a connection and the server result flags an error; otherwise the
					// result passes on unchanged.
					if ((core != null) && !string.IsNullOrWhiteSpace(core.Uid) && core.Cli.IsVitaXConnected && serverResult.IsGetPendingAppointmentsError)
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|getpendingappointments error is present|{1}|{2}|{3}", ssIntf.DisplayName, DateTime.Now.ToString("o"), core.Uid, core.Cli.IsVitaXConnected));
						// FromAsyncPattern wraps the Begin/End pair, and Defer delays the call
						// until subscription; the request body carries the core Uid as
						// vxInstitutionUid.
						return Observable.Defer(() =>
								Observable.FromAsyncPattern<string, JObject, IStateCallCustomfunctionResult>(core.Cli.BeginCallEservices, core.Cli.EndCallEservices)
								("getPendingAppointmentRequests", JObjectParser.Parse("{\"vxInstitutionUid\":\"" + core.Uid + "\"}")))
							.SelectMany(res =>
							{
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|getPendingAppointmentRequests vitax call received|{1}|{2}|{3}|{4}|{5}", ssIntf.DisplayName, DateTime.Now.ToString("o"), core.Uid, core.Cli.IsVitaXConnected, res, (res != null) ? (object)res.ReturnParamJson : null));
								// A call counts as successful only when a result exists,
								// CallResult is the string "0" and DpError is unset. Any other
								// outcome yields a null element, which still leads to the re-query
								// below.
								if ((res != null) && (res.CallResult == "0") && (res.DpError == null))
								{
									Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|vitax call successful calling GetPendingAppointments|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), core.Uid, core.Cli.IsVitaXConnected, res));
									// Polls the server result once a second, up to 120 polls,
									// while the result is null or flags an error. ToArray emits
									// one array when a good result stops the poll or the limit is
									// reached, so the wait lasts about two minutes at most. A
									// failing poll is replaced by a single null, which ends the
									// wait early.
									IObservable<GetPendingAppointmentsServerResult[]> waitingForSuccesfulResult = Observable.Interval(TimeSpan.FromSeconds(1))
										.SelectMany(tt => parent.GetPendingAppointmentsServerResultObservable())
										.Catch(Observable.Return<GetPendingAppointmentsServerResult>(null))
										.Take(120)
										.TakeWhile(r => (r == null) || r.IsGetPendingAppointmentsError)
										.Do(dummy =>
										{
											Trace.WriteLineIf(ssIntf.Enabled, "GetPendingAppointments failed");
										})
										.ToArray();

									// The remote result goes to the parent first, and the value
									// the parent produces is held until the wait above finishes,
									// then forwarded unchanged.
									return parent.GetPendingAppointmentsObservable(res.GenerateElement())
										.SelectMany(getPendingAppointmentsResult => waitingForSuccesfulResult.Select(dummy => getPendingAppointmentsResult));
								}
								return Observable.Return<XmlElement>(null);
							})
							.SelectMany(getPendingAppointmentsResult =>
							{
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|before retry GetPendingAppointmentsServerResult|{1}|{2}|{3}|{4}", ssIntf.DisplayName, DateTime.Now.ToString("o"), core.Uid, core.Cli.IsVitaXConnected, (getPendingAppointmentsResult != null) ? getPendingAppointmentsResult.OuterXml : null));
								// Whatever the remote step produced, a fresh server result is
								// fetched and becomes this tick's value.
								return parent.GetPendingAppointmentsServerResultObservable();
							})
							.Catch(Observable.Empty<GetPendingAppointmentsServerResult>());
					}
					return Observable.Return(serverResult);
				})
				.ObserveOn(dispatcher)
				.Subscribe(
				serverResult =>
				{
					{
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+getPendingAppointmentsSubscription|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), serverResult));
						// The catalog is synchronised from every result before anything else, so
						// the notifications raised below reflect its new content.
						appointmentRequestCatalog.SynchronizeListboxCollection(serverResult);

						// Broker operations are processed only on the computer whose name the
						// server result carries; other computers only log it.
						if (Environment.MachineName.Equals(serverResult.ComputerName))
						{
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|jdu zpracovat objednavky brokerem|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
							SynchroCreateParam synchroCreateParam = serverResult.GetSynchroCreateParam;
							// Requires a core and a non-empty parameter marked as broker.
							if ((synchroCreateParam != null) && (core != null) && (!synchroCreateParam.IsEmpty) && synchroCreateParam.IsBroker)
							{
								if (!synchroOperationsCache.Exists(synchroCreateParam))
								{
									core.ProcessSynchroOperations(synchroCreateParam);
								}
								else
								{
									Trace.WriteLine("duplicita operation create " + synchroCreateParam.GenerateInputParameter(""));
								}
							}
						}
						else
						{
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|objednávky vytvořené brokerem budou zpracovány na počítači|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o"), serverResult.ComputerName));
						}

						// Download errors replace the previous ones on each tick; an empty list is
						// stored as null, which the error members treat as no errors.
						IEservicesError[] downloadOperationErrors = serverResult.GetEsErrors().ToArray();

						if (downloadOperationErrors.Length > 0)
							eservicesErrors = downloadOperationErrors;
						else
							eservicesErrors = null;

						OnPropertyChanged("EservicesErrors");
						OnPropertyChanged("IsError");

						// The bound collection is refreshed only while a listener is attached to
						// PropertyChanged.
						if (PropertyChanged != null)
						{
							Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsPendingAppointment", ToString(), DateTime.Now.ToString("o"), ""));
							PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsPendingAppointment"));

							Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "AffectedEbookingCalendars", ToString(), DateTime.Now.ToString("o"), ""));
							PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("AffectedEbookingCalendars"));

							Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "AppointmentRequestOperationModels", ToString(), DateTime.Now.ToString("o"), ""));
							UpdateAppointmentRequestOperationModels();
						}
						var affectedDateSegmentRefs = serverResult.AffectedDateSegmentRefs;
						// Segments are emitted only when the server lists at least one.
						if (affectedDateSegmentRefs != null && affectedDateSegmentRefs.Length > 0)
						{
							refreshCalenControlDates.OnNext(serverResult.AffectedDateSegmentRefs);
						}
						Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|-getPendingAppointmentsSubscription|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
					}
				}
				, ex =>
				{
					// An error reaching here ends the poll subscription, so polling stops; the
					// error is reported through the container.
					ValvivexContainer.FailException(ex, "getPendingAppointmentsSubscription", new StackTrace(true));
				});

			// Runs each operation pushed through PerformAppointmentRequestOperation, pairing
			// server replies with their operation.
			processClickSubscription = processObserver
				.Do(aro =>
				{
					// Receipts are marked Pending before the parent call, so the list shows them
					// as in progress.
					foreach (var obj in aro.AppointmentReceipts)
					{
						appointmentRequestCatalog.UpdateAsyncStatus(obj.AppointmentUid, AsyncStatus.Pending);
					}
				})
				.SelectMany(
					appointmentRequestOperation =>
					{
						// A failed call is logged, and its receipts are marked Error on the
						// dispatcher together with the list refresh. The operation then yields
						// nothing, so the pipeline keeps running for later operations.
						IObservable<XmlElement> performAppointmentRequestOperationObservable = Observable.Defer(() => parent.PerformAppointmentRequestOperationObservable(appointmentRequestOperation))
							.Catch((Exception ex) =>
							{
								Trace.WriteLine("PerformAppointmentRequestOperation failed: " + ex);
								dispatcher.BeginInvoke(new Action(() =>
								{
									foreach (var obj in appointmentRequestOperation.AppointmentReceipts)
									{
										appointmentRequestCatalog.UpdateAsyncStatus(obj.AppointmentUid, AsyncStatus.Error);
									}
									UpdateAppointmentRequestOperationModels();
									OnPropertyChanged("IsPendingAppointment");
								}));
								return Observable.Empty<XmlElement>();
							});

						// Each server reply is paired with its operation so the subscriber knows
						// which receipts to update.
						return
						from serverResult in performAppointmentRequestOperationObservable
						select new { AppointmentRequestOperation = appointmentRequestOperation, ServerResult = serverResult };
					})
				.ObserveOn(dispatcher)
				.Subscribe(oprationAndAsyncResult =>
				{
					// A null reply skips the error check and takes the success path.
					if (oprationAndAsyncResult.ServerResult != null)
					{
						XmlNode esErrors;
						// Errors are searched for anywhere in the reply. With at least one error,
						// every receipt of the operation is marked Error and the method returns
						// before the success path.
						if (((esErrors = oprationAndAsyncResult.ServerResult.SelectSingleNode("//esErrors")) != null))
						{
							eservicesCommitErrors = EservicesErrorXmlWrapper.GetEsErrors(esErrors).ToArray();

							if (eservicesCommitErrors.Length > 0)
							{
								foreach (var obj in oprationAndAsyncResult.AppointmentRequestOperation.AppointmentReceipts)
								{
									appointmentRequestCatalog.UpdateAsyncStatus(obj.AppointmentUid, AsyncStatus.Error);
								}

								if (PropertyChanged != null)
								{
									{
										Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "AppointmentRequestOperationModels", ToString(), DateTime.Now.ToString("o"), ""));
										UpdateAppointmentRequestOperationModels();
									}
									{
										Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsPendingAppointment", ToString(), DateTime.Now.ToString("o"), ""));
										PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsPendingAppointment"));
									}
									PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("EservicesErrors"));
									PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsError"));
								}

								return;
							}
						}
					}

					// Reached when the reply is null, has no esErrors node, or lists no errors:
					// commit errors are cleared and each receipt is marked Commited.
					eservicesCommitErrors = null;
					OnPropertyChanged("EservicesErrors");
					OnPropertyChanged("IsError");

					foreach (var obj in oprationAndAsyncResult.AppointmentRequestOperation.AppointmentReceipts)
					{
						appointmentRequestCatalog.UpdateAsyncStatus(obj.AppointmentUid, AsyncStatus.Commited);


						if (PropertyChanged != null)
						{
							{
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "AppointmentRequestOperationModels", ToString(), DateTime.Now.ToString("o"), ""));
								UpdateAppointmentRequestOperationModels();
							}
							{
								Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsPendingAppointment", ToString(), DateTime.Now.ToString("o"), ""));
								PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs("IsPendingAppointment"));
							}
						}
						// Fires once per receipt, so an operation with three receipts emits three
						// times.
						pendingAppsButtonClicked.OnNext(new object());
					}

					// Only AppointmentRequest receipts that have a calendar id contribute a
					// segment, built from that id and the receipt date.
					var affectedDateSegmentRefs = (from receipt in oprationAndAsyncResult.AppointmentRequestOperation.AppointmentReceipts
												   where receipt is AppointmentRequest && ((AppointmentRequest)receipt).EbookingCalendarId.HasValue
												   select new DateSegmentRef(((AppointmentRequest)receipt).EbookingCalendarId.Value, ((AppointmentRequest)receipt).Date)).Distinct(); // Distinct je zde kvůli tomu, že se může v jedné akci změnit kalendář více rezervací.
					refreshCalenControlDates.OnNext(affectedDateSegmentRefs);

				}
				, ex =>
				{
					ValvivexContainer.FailException(ex, "ProcessClick", new StackTrace(true));
				});
		}



		public void SynchronizeCalendarAppointmentsClick(DispatchedMessageBoxInfo dispatchedMessage)
		{
			if (core != null)
			{
				core.SynchronizeCalendarAppointmentsClick(dispatchedMessage);
			}
		}

		public void SynchronizeCalendarClick(DispatchedMessageBoxInfo dispatchedMessage)
		{
			if (core != null)
			{
				core.SynchronizeCalendarClick(dispatchedMessage);
			}
		}

		protected void OnPropertyChanged(string name)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(name));
			}
		}

		/// <summary>
		/// Copies the catalog's models into the bound collection through the catalog's static
		/// helper; without a core the collection is emptied instead.
		/// </summary>
		private void UpdateAppointmentRequestOperationModels()
		{
			if (core != null)
			{
				AppointmentRequestCatalog.UpdateAppointmentRequestOperationModels(appointmentRequestCatalog.AppointmentRequestOperationModels, appointmentRequestOperationModels);
			}
			else
			{
				appointmentRequestOperationModels.Clear();
			}
		}

		/// <summary>
		/// Switch named after the lowercased class name that gates the Trace.WriteLineIf calls in
		/// this class; the duplicate-operation and failed-operation messages are written regardless
		/// of it.
		/// </summary>
		static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(EservicesModelServer).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(EservicesModelServer).ToString(), "1");
	}
}
