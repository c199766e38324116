/*
 * Exposes the main window model's settings and view state as bindable properties, most of them
 * thin wrappers over the Config object that read null or a fixed default while Config is unset and
 * drop writes in that case. A second group derives values from the window width and from whether
 * an appointment is being edited in the embedded form, which together choose the layout tier and
 * the effective display range. Several properties hand out the single dataManager object under
 * different data-manager interfaces, or pass through observables from it and from the e-services
 * model. PinnedCalendars merges configured, requested and logged-user calendars and may write the
 * logged user's calendar back into Config.
 */
namespace EBooking {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Linq;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Documents;
	using cz.valvivex.com.EBooking;

	using cgmeb = cz.valvivex.com.EBooking;

	public partial class MainWindowModel : IDisposable, INotifyPropertyChanged, ICalendarsPanelModelParent, IActiveActivityModelParent
		, IActivityTypesSearchModelParent, IImplementationFormModelParent, IServiceFunctionMainWindowParent, IActivePatientModelParent
		, IPresenceConfig, IPatientSearchNoteConfig, ISelectorSwitchModelParent, IOrientationSwitchModelParent, IGroupingSwitchModelParent
		, IActiveCalendarModelParent, ICalendarSearch, ICalMatrixModelParent, ICalendarControlCommandParent, ICalendarControlSnapshot, IMainFormEmbededModelParent
		, IAppointmentEventModelParent, IPrintMainModelParent, ISmsTemplateSelectAndSendFormModelParent, IEmailTemplateSelectAndSendFormModelParent, IAppointmentEventsDataManager
		, ICursorLabelControlModelParent, IHolidayDefinitionModelParent, INewAppointmentBubble2ModelParent, ICalendarsManagementModelParent, IActiveCalendarManager
		, IActivePatientAppSummaryParent, IWorkingHoursModelParent, EServices.IEservicesModelParent, IDayNoteModelParent, IPatientNoteModelParent, IEbEmailBuilderParent
		, IWHExceptionsModelParent, WorkingHours.IWorkingHoursMainModelParent, EServices.IEservicesServerModelParent, ITimeSegmentWrapperParent
		, IActivePatientContactsModelParent, ISummaryMenuModelParent, IActivePatientToDoTasksModelParent, IActivePatientInfoModelParent
		, ICalendarsGroupsManagementModelParent
	{
		/// <summary>
		/// While Config is unset this reads null and ignores writes, as most Config-backed
		/// properties below do; this setter raises no change notification, so bindings are not
		/// refreshed by a write.
		/// </summary>
		public bool? DisablePreselectedActivity
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.DisablePreselectedActivity;
				}
				return response;
			}

			set
			{
				if (Config != null)
				{
					Config.DisablePreselectedActivity = value;
				}
			}
		}

		/// <summary>
		/// The change notification is raised only when Config exists, so a write made before Config
		/// is loaded leaves bindings untouched as well as the value.
		/// </summary>
		public bool? DisplayOnlySelActionWH
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.DisplayOnlySelActionWH;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.DisplayOnlySelActionWH = value;
					OnPropertyChanged("DisplayOnlySelActionWH");
				}
			}
		}

		/// <summary>
		/// Collapses the extended range into the coarser DisplayRangeType: both WorkWeek and Week
		/// become Week, and any DisplayRangeTypeEx value not listed throws ArgumentException rather
		/// than returning a guess.
		/// </summary>
		public DisplayRangeType DisplayRange
		{
			get
			{
				DisplayRangeType type;
				DisplayRangeTypeEx displayRangeEx = DisplayRangeEx;
				switch (displayRangeEx)
				{
					case DisplayRangeTypeEx.Day:
						type = DisplayRangeType.Day;
						break;

					case DisplayRangeTypeEx.WorkWeek:
						type = DisplayRangeType.Week;
						break;

					case DisplayRangeTypeEx.Week:
						type = DisplayRangeType.Week;
						break;

					case DisplayRangeTypeEx.TwoWeeks:
						type = DisplayRangeType.TwoWeeks;
						break;

					case DisplayRangeTypeEx.Month:
						type = DisplayRangeType.Month;
						break;

					default:
						throw new ArgumentException("default case: " + DisplayRangeEx.ToString(), "displayRangeEx");
				}
				return type;
			}
		}

		/// <summary>
		/// Two ranges are kept, one for while an appointment is edited in the embedded form and one
		/// for the normal view, so opening and closing the form switches views without losing
		/// either choice.
		/// </summary>
		public DisplayRangeTypeEx DisplayRangeEx
		{
			get
			{
				DisplayRangeTypeEx displayRange;

				if (IsAppointmentEditedInEmbededForm == true)
				{
					// With no range stored for the open form, one is derived from the closed-form
					// range: a window narrower than 1300 gives Day, otherwise Month is narrowed to
					// Week; e.g. width 1400 with Month gives Week, width 1200 with Month gives
					// Day.
					if (displayRangeOpenEmbedForm.HasValue == false)
					{
						displayRange = this.displayRangeClosedEmbedForm;
						if (mainWindowSize.Width < 1300)
						{
							displayRange = DisplayRangeTypeEx.Day;//proto by bylo dobre zvolit Week ale pokud neni nastaveno showWeeends, tak se ve snimku 
							//tydne nezobrazuji objednavky
						}
						else if (displayRangeClosedEmbedForm == DisplayRangeTypeEx.Month)
						{
							displayRange = DisplayRangeTypeEx.Week;
						}

						// This runs after the width check, so it only matters when the window is
						// at least 1300 wide; e.g. width 1500 with a closed-form WorkWeek yields
						// Week.
						if (displayRange == DisplayRangeTypeEx.WorkWeek)
						{
							displayRange = DisplayRangeTypeEx.Week;
						}
					}
					else
					{
						displayRange = displayRangeOpenEmbedForm.Value;
					}
				}
				else
				{
					displayRange = this.displayRangeClosedEmbedForm;
				}


				return displayRange;
			}
			// The value goes to whichever slot matches the current embedded-form state, so after a
			// write while the form is open the stored value is returned in that mode instead of
			// the width-based fallback.
			set
			{
				if (IsAppointmentEditedInEmbededForm == true)
				{
					displayRangeOpenEmbedForm = value;
				}
				else
				{
					displayRangeClosedEmbedForm = value;
				}
				//Note: Nullable type
				OnPropertyChanged("DisplayRangeEx");
			}
		}

		/// <summary>
		/// Plain backing-field property that raises a change notification on every write, even when
		/// the value is unchanged.
		/// </summary>
		public DateTime FirstDayForDisplayRange
		{
			get
			{
				return firstDayForDisplayRange;
			}

			set
			{
				firstDayForDisplayRange = value;
				OnPropertyChanged("FirstDayForDisplayRange");
			}
		}

		public bool? DontViewAppInCalendarCenter
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.DontViewAppInCalendarCenter;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.DontViewAppInCalendarCenter = value;
					OnPropertyChanged("DontViewAppInCalendarCenter");
				}
			}
		}

		public bool? DontViewCurrentTime
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.DontViewCurrentTime;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.DontViewCurrentTime = value;
					OnPropertyChanged("DontViewCurrentTime");
				}
			}
		}

		/// <summary>
		/// A missing Config or an unset flag both read as false; a write always stores a definite
		/// value into Config.
		/// </summary>
		public bool EmailAlarmAlowed
		{
			get
			{
				bool response = false;
				if (Config != null)
				{
					if (Config.EmailAlarmAlowed.HasValue)
					{
						response = Config.EmailAlarmAlowed.Value;
					}
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.EmailAlarmAlowed = value;
				}
			}
		}

		/// <summary>
		/// Reads as a zero span when Config or its stored remind time is missing.
		/// </summary>
		public TimeSpan EmailAlarmRemindTime
		{
			get
			{
				TimeSpan response = TimeSpan.FromMilliseconds(0);
				if (Config != null)
				{
					if (Config.EmailAlarmRemindTime.HasValue)
					{
						response = Config.EmailAlarmRemindTime.Value;
					}
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.EmailAlarmRemindTime = value;
				}
			}
		}

		/// <summary>
		/// Reads false when Config is missing or holds no value; the setter writes to Config
		/// without checking it first.
		/// </summary>
		public bool EmailTemplateAlwaysSelect
		{
			get
			{
				bool response = false;
				if (Config != null)
				{
					if (Config.EmailTemplateAlwaysSelect.HasValue)
					{
						response = Config.EmailTemplateAlwaysSelect.Value;
					}
				}
				return response;
			}
			set
			{
				Config.EmailTemplateAlwaysSelect = value;
			}
		}




		/// <summary>
		/// Read-only access to the embedded-forms model; IsAppointmentEditedInEmbededForm and
		/// IsPatientSummaryEmbededForm below read through the same field.
		/// </summary>
		[Bindable(true)]
		public MainFormEmbededModel EmbededFormsModel
		{
			get { return _embededFormsModel; }
		}

		/// <summary>
		/// Falls back to Collapsed when no e-services model exists, so the button stays hidden
		/// until one is present.
		/// </summary>
		public Visibility ESButtonVisibility
		{
			get
			{
				Visibility response = Visibility.Collapsed;
				if (eservices != null)
				{
					response = eservices.ESButtonVisibility;
				}
				return response;
			}
		}

		/// <summary>
		/// Evaluated through the data manager on every read; nothing is cached here.
		/// </summary>
		public bool ClickDocIsImplemented
		{
			get
			{
				return dataManager.GetClickDocInfo().IsImplemented();
			}
		}

		/// <summary>
		/// The notification is raised only on an actual change, so repeated writes of the same
		/// value cause no rebinding.
		/// </summary>
		public bool ClickDocPendingPreAppExist
		{
			get
			{
				return clickDocPendingPreAppExist;
			}
			set
			{
				if (clickDocPendingPreAppExist != value)
				{
					clickDocPendingPreAppExist = value;
					OnPropertyChanged("ClickDocPendingPreAppExist");
				}
			}
		}




		public EServices.IEservicesModel Eservices
		{
			get
			{
				return eservices;
			}
		}

		public IObservable<FlowDocument> ESERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver
		{
			get
			{
				return eSERVICESUpgradeCalendarDefinitionUpgradeMessageBoxObserver;
			}
		}

		/// <summary>
		/// This and the other data-manager properties below return the same dataManager instance,
		/// each typed as the interface a particular child model expects.
		/// </summary>
		public IEsSummaryDataManager EsSummaryDataManager
		{
			get { return dataManager; }
		}

		public bool? EventIcons
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					if (Config.EventIcons.HasValue)
					{
						response = (bool)Config.EventIcons;
					}
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.EventIcons = value;
				}
			}
		}

		public IObservable<object> FocusCalendarObserver
		{
			get { return focusCalendar; }
		}

		/// <summary>
		/// Only an explicit true in Config yields true; a stored false, an unset value or a missing
		/// Config all read as null.
		/// </summary>
		public bool? FullPatientInfo
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					if (Config.FullPatientInfo.HasValue)
					{
						if (Config.FullPatientInfo.Value == true)
						{
							response = true;
						}
					}
				}
				return response;
			}
		}

		/// <summary>
		/// An unset Config value reads as true, but a missing Config still reads as null.
		/// </summary>
		public bool? FullScreenWithVisiblePanel
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.FullScreenWithVisiblePanel;
					if (response == null)
						response = true;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.FullScreenWithVisiblePanel = value;
					OnPropertyChanged("FullScreenWithVisiblePanel");
				}
			}
		}

		public bool GroupByCalen
		{
			get
			{
				return groupByCalen;
			}
			set
			{
				groupByCalen = value;
				OnPropertyChanged("GroupByCalen");
			}
		}

		public GroupingSwitchModel GroupingSwitchModel
		{
			get
			{
				return groupingSwitchModel;
			}
		}

		public bool? HighLightingEnabled
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.HighLightingEnabled;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.HighLightingEnabled = value;
					OnPropertyChanged("HighLightingEnabled");
				}
			}
		}

		public IHolidayDefinitionDataManager HolidayDefinitionDataManager
		{
			get { return dataManager; }
		}

		public int? HoursPerView
		{
			get
			{
				int? response = null;
				if (Config != null)
				{
					response = Config.HoursPerView;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.HoursPerView = value;
					OnPropertyChanged("HoursPerView");
				}
			}
		}

		public IImplementationFormModelDataManager ImplementationFormModelDataManager
		{
			get { return dataManager; }
		}

		/// <summary>
		/// Each emitted array is de-duplicated with Distinct using DateSegmentRef's equality, e.g.
		/// [a, b, a] is passed on as [a, b]; every read builds a new projected observable over the
		/// data manager's stream.
		/// </summary>
		public IObservable<DateSegmentRef[]> InvalidatedDateSegmentRefs
		{
			get
			{
				return dataManager.InvalidatedDateSegmentRefs.Select(
					(DateSegmentRef[] dsrs) => dsrs.Distinct().ToArray()
				);
			}
		}

		public IObservable<DateTime[]> InvalidatedDayNotesObserver
		{
			get
			{
				return dataManager.InvalidatedDayNotesObserver;
			}
		}

		/// <summary>
		/// Returns false as soon as any visible panel is collapsed; hidden panels are ignored, so
		/// with no panel visible the result is true, and with only DayNote visible and expanded it
		/// is also true.
		/// </summary>
		public bool IsAllVisibleInfoPanelExpanded
		{
			get
			{
				if (ActivePatientToDoTasksModel.IsUserControlVisible && (!ActivePatientToDoTasksModel.IsExpanded || !ActivePatientToDoTasksModel.IsUserControlVisible))
				{
					return false;
				}
				if (ActivePatientAppSummaryModel.IsUserControlVisible && (!ActivePatientAppSummaryModel.IsExpanded || !ActivePatientAppSummaryModel.IsUserControlVisible))
				{
					return false;
				}
				if (ActivePatientContactsModel.IsUserControlVisible && (!ActivePatientContactsModel.IsExpanded || !ActivePatientContactsModel.IsUserControlVisible))
				{
					return false;
				}
				if (ActivePatientInfoModel.IsUserControlVisible && (!ActivePatientInfoModel.IsExpanded || !ActivePatientInfoModel.IsUserControlVisible))
				{
					return false;
				}
				if (DayNoteModel.IsUserControlVisible && (!DayNoteModel.IsExpanded || !DayNoteModel.IsUserControlVisible))
				{
					return false;
				}
				if (PatientNoteModel.IsUserControlVisible && (!PatientNoteModel.IsExpanded || !PatientNoteModel.IsUserControlVisible))
				{
					return false;
				}
				return true;
			}
		}

		/// <summary>
		/// True when at least one of the six info panels reports its user control as visible.
		/// </summary>
		public bool IsAnyInfoPanelVisible
		{
			get
			{
				return ActivePatientToDoTasksModel.IsUserControlVisible || ActivePatientAppSummaryModel.IsUserControlVisible || ActivePatientContactsModel.IsUserControlVisible || ActivePatientInfoModel.IsUserControlVisible || DayNoteModel.IsUserControlVisible || PatientNoteModel.IsUserControlVisible;
			}
		}

		/// <summary>
		/// An unset value in Config reads as expanded (true); both getter and setter access Config
		/// without a null check.
		/// </summary>
		public bool IsAppEventsExpanded
		{
			get
			{
				if (Config.IsAppEventsExpanded == null)
				{
					return true;
				}
				return Config.IsAppEventsExpanded.Value;
			}
			set
			{
				Config.IsAppEventsExpanded = value;
			}
		}
		/// <summary>
		/// Reads false when no embedded-forms model exists; DisplayRangeEx depends on this value to
		/// pick its storage slot.
		/// </summary>
		public bool IsAppointmentEditedInEmbededForm
		{
			get
			{
				bool res = false;
				if (_embededFormsModel != null)
				{
					res = _embededFormsModel.IsAppointmentEditedInEmbededForm;
				}

				return res;
			}
		}

		/// <summary>
		/// Returns the stored Config value or null when Config or the value is missing.
		/// </summary>
		public bool? IsCalendarsPanelRadioMode
		{
			get
			{
				bool? res = null;

				if (Config != null)
				{
					if (Config.IsCalendarsPanelRadioMode.HasValue)
					{
						res = Config.IsCalendarsPanelRadioMode;
					}
				}
				return res;
			}

			// Raises the notification for PinnedCalendars rather than for this property, so
			// bindings on the pinned calendar list are re-read after the mode changes.
			set
			{
				Config.IsCalendarsPanelRadioMode = value;
				OnPropertyChanged("PinnedCalendars");
			}
		}

		public IServiceFunctionsDataManager IServiceFunctionsDataManager
		{
			get { return dataManager; }
		}

		/// <summary>
		/// Also announces IsAnyInfoPanelVisible so that dependent bindings re-evaluate when the
		/// panel opens or closes.
		/// </summary>
		public bool IsEsPanelOpen
		{
			get
			{
				return isEsPanelOpen;
			}
			set
			{
				isEsPanelOpen = value;
				OnPropertyChanged("IsEsPanelOpen");
				OnPropertyChanged("IsAnyInfoPanelVisible");
			}
		}

		/// <summary>
		/// Unlike most setters here, the notification is raised even when Config is missing and
		/// nothing is stored.
		/// </summary>
		public bool? IsFullscreen
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.IsFullscreen;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.IsFullscreen = value;
				}
				OnPropertyChanged("IsFullscreen");
			}
		}

		/// <summary>
		/// An unset Config value reads as false; this and NoAutoQueueing below access Config
		/// without a null check.
		/// </summary>
		public bool IsManualQueueing
		{
			get
			{
				bool response = false;
				if (Config.IsManualQueueing.HasValue)
				{
					if (Config.IsManualQueueing.Value)
						response = true;
				}
				return response;
			}

			set
			{
				Config.IsManualQueueing = value;
			}
		}

		public bool NoAutoQueueing
		{
			get
			{
				bool response = false;
				if (Config.NoAutoQueueing.HasValue)
				{
					if (Config.NoAutoQueueing.Value)
						response = true;
				}
				return response;
			}
			set
			{
				Config.NoAutoQueueing = value;
			}
		}

		public bool IsPatientSummaryEmbededForm
		{
			get
			{
				bool res = false;
				if (_embededFormsModel != null)
				{
					res = _embededFormsModel.IsPatientSummaryEmbededForm;
				}

				return res;
			}
		}

		/// <summary>
		/// Items narrow from 200 to 180 when the left info panel's scroll bar is shown, presumably
		/// to leave room for it.
		/// </summary>
		public double LeftInfoPannelItemWidth
		{
			get
			{
				double itemWidth = 200;
				if (leftInfoPannelScrollVisible == true)
				{
					itemWidth = 180;
				}
				return itemWidth;
			}
		}

		/// <summary>
		/// Write-only; a real change raises the notification for LeftInfoPannelItemWidth, the
		/// property that depends on this flag.
		/// </summary>
		public bool LeftInfoPannelScrollVisible
		{
			set
			{
				if (leftInfoPannelScrollVisible != value)
				{
					leftInfoPannelScrollVisible = value;
					OnPropertyChanged("LeftInfoPannelItemWidth");
				}
			}
		}




		/// <summary>
		/// Resolved once and cached in _loggedUserCapabilities; the first choice is a calendar
		/// whose owner id, after ExtractUIdFromComplexUId, equals the logged user's AisUserId.
		/// </summary>
		public Calendar LoggedUserCalendar
		{
			get
			{
				if (_loggedUserCapabilities == null)
				{
					_loggedUserCapabilities = new LoggedUserCapabilities();
					cgmeb.Calendar[] cals = dataManager.Calendars;
					cgmeb.Calendar c = cals.FirstOrDefault((cgmeb.Calendar cal) =>
					{
						return DataToolbox.ExtractUIdFromComplexUId(cal.OwnerAisId) == LoginInfo.AisUserId;
					}
					);
					#region fallback to old app & dev plans
					// Fallback: find the user with the logged AisId, then a calendar whose owner
					// id contains an underscore-separated part that matches that user's ICP.
					if (c == null)
					{
						cgmeb.User loggedUser = null;
						loggedUser = dataManager.GetUsers().FirstOrDefault((cgmeb.User u) =>
						{
							return u.AisId == LoginInfo.AisUserId;
						}
						);
						if (loggedUser != null)
						{
							c = cals.FirstOrDefault((cgmeb.Calendar cal) =>
							{
								bool lb_ret = false;
								// E.g. an owner id "x_123 " splits into ["x", "123 "], and "123"
								// after Trim is compared with the user's ICP; ids without an
								// underscore never match.
								string[] parts = cal.OwnerAisId.Split(new char[] { '_' });
								if (parts.Length > 1)
								{
									lb_ret = parts[1].Trim() == loggedUser.ICP;
								}
								return lb_ret;
							}
							);
						}
					}
					#endregion
					// The result is cached even when it is null, so later reads return null
					// without searching again for as long as the capabilities object is kept.
					_loggedUserCapabilities.LoggedUserCalendar = c;
				}
				return _loggedUserCapabilities.LoggedUserCalendar;
			}
		}

		public valvivex.lib.service.ILoginInfo LoginInfo
		{
			get
			{
				return loginInfo;
			}
		}

		/// <summary>
		/// Picks the layout tier from the window width, with thresholds at 1165, 1248, 1429 and
		/// 1480; e.g. a width of 1440 gives L4_ShortActivitySelection and 1480 or more gives the
		/// full layout.
		/// </summary>
		public MainWindowLayouts MainWindowLayout
		{
			get
			{
				MainWindowLayouts currentLayout;
				if (mainWindowSize.Width < 1165)
				{
					currentLayout = MainWindowLayouts.L1_DisabledActivityAndCalendar;
				}
				else if (mainWindowSize.Width < 1248)
				{
					currentLayout = MainWindowLayouts.L2_DisabledCalendarControl;
				}
				else if (mainWindowSize.Width < 1429)
				{
					currentLayout = MainWindowLayouts.L3_ChangedDescriptionCalendars;
				}
				else if (mainWindowSize.Width < 1480)//originaly 1431 mainWindowSize.Width My newValue for ActivityBubble sychronization
				{
					currentLayout = MainWindowLayouts.L4_ShortActivitySelection;
				}
				else
				{
					currentLayout = MainWindowLayouts.L5_FullLayout;
				}

				return currentLayout;
			}
		}

		public bool? MarkAreaByActionDuration
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.MarkAreaByActionDuration;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MarkAreaByActionDuration = value;
					OnPropertyChanged("MarkAreaByActionDuration");
				}
			}
		}

		public bool MarkNotPresentButExcusedPatients
		{
			get
			{
				bool response = false;
				if (Config != null)
				{
					if (Config.MarkNotPresentButExcusedPatients.HasValue)
					{
						response = Config.MarkNotPresentButExcusedPatients.Value;
					}
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MarkNotPresentButExcusedPatients = value;
					OnPropertyChanged("MarkNotPresentButExcusedPatients");
				}
			}
		}

		public bool MarkNotPresentNotExcusedPatients
		{
			get
			{
				bool response = false;
				if (Config != null)
				{
					if (Config.MarkNotPresentNotExcusedPatients.HasValue)
					{
						response = Config.MarkNotPresentNotExcusedPatients.Value;
					}
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MarkNotPresentNotExcusedPatients = value;
					OnPropertyChanged("MarkNotPresentNotExcusedPatients");
				}
			}
		}

		/// <summary>
		/// Write-only from outside: callers install the handler, and only this class can read and
		/// invoke it.
		/// </summary>
		public Action<string, string> MessageService { private get; set; }

		public string MonitorName
		{
			get
			{
				string response = null;
				if (Config != null)
				{
					response = Config.MonitorName;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MonitorName = value;
				}
			}
		}

		public double? MonitorWorkingAreaX1
		{
			get
			{
				double? response = null;
				if (Config != null)
				{
					response = Config.MonitorWorkingAreaX1;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MonitorWorkingAreaX1 = value;
				}
			}
		}

		public double? MonitorWorkingAreaX2
		{
			get
			{
				double? response = null;
				if (Config != null)
				{
					response = Config.MonitorWorkingAreaX2;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MonitorWorkingAreaX2 = value;
				}
			}
		}

		public double? MonitorWorkingAreaY1
		{
			get
			{
				double? response = null;
				if (Config != null)
				{
					response = Config.MonitorWorkingAreaY1;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MonitorWorkingAreaY1 = value;
				}
			}
		}

		public double? MonitorWorkingAreaY2
		{
			get
			{
				double? response = null;
				if (Config != null)
				{
					response = Config.MonitorWorkingAreaY2;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.MonitorWorkingAreaY2 = value;
				}
			}
		}

		/// <summary>
		/// Defaults to true, unlike the other flags here, when Config or its stored value is
		/// missing.
		/// </summary>
		public bool NationalHolidayFakeApps
		{
			get
			{
				bool response = true;
				if (Config != null)
				{
					if (Config.NationalHolidayFakeApps.HasValue)
					{
						response = Config.NationalHolidayFakeApps.Value;
					}
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.NationalHolidayFakeApps = value;
				}
			}
		}

		/// <summary>
		/// This property and the three that follow fall back to the matching
		/// EbookingContract.PresenceConstants value when Config or the stored number is missing.
		/// </summary>
		public int NotPresentButExcusedAmountLastApps
		{
			get
			{
				int response = EbookingContract.PresenceConstants.NOT_PRES_BUT_EXC_AMOUNT_LAST_APPS;
				if (Config != null)
				{
					if (Config.NotPresButExcusedAmountLastApps.HasValue)
					{
						response = Config.NotPresButExcusedAmountLastApps.Value;
					}
				}
				return response;
			}

			set
			{
				if (Config != null)
				{
					Config.NotPresButExcusedAmountLastApps = value;
				}
			}
		}

		public int NotPresentButExcusedMinAmountOfAbsences
		{
			get
			{
				int response = EbookingContract.PresenceConstants.NOT_PRES_BUT_EXC_MIN_AMOUNT;
				if (Config != null)
				{
					if (Config.NotPresButExcMinAmountOfAbsences.HasValue)
					{
						response = Config.NotPresButExcMinAmountOfAbsences.Value;
					}
				}
				return response;
			}

			set
			{
				if (Config != null)
				{
					Config.NotPresButExcMinAmountOfAbsences = value;
				}
			}
		}

		public int NotPresentNotExcusedAmountLastApps
		{
			get
			{
				int response = EbookingContract.PresenceConstants.NOT_PRES_NOT_EXC_AMOUNT_LAST_APPS;
				if (Config != null)
				{
					if (Config.NotPresNotExcAmountLastApps.HasValue)
					{
						response = Config.NotPresNotExcAmountLastApps.Value;
					}
				}
				return response;
			}

			set
			{
				if (Config != null)
				{
					Config.NotPresNotExcAmountLastApps = value;
				}
			}
		}

		public int NotPresentNotExcusedMinAmountOfAbsences
		{
			get
			{
				int response = EbookingContract.PresenceConstants.NOT_PRES_NOT_EXC_MIN_AMOUNT;
				if (Config != null)
				{
					if (Config.NotPresNotExcMinAmountOfAbsences.HasValue)
					{
						response = Config.NotPresNotExcMinAmountOfAbsences.Value;
					}
				}
				return response;
			}

			set
			{
				if (Config != null)
				{
					Config.NotPresNotExcMinAmountOfAbsences = value;
				}
			}
		}

		public int? NumberOfMonthsBackForPatAppointmentsSearch
		{
			get
			{
				int? response = null;
				if (Config != null)
				{
					response = Config.NumberOfMonthsBackForPatAppointmentsSearch;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.NumberOfMonthsBackForPatAppointmentsSearch = value;
					OnPropertyChanged("NumberOfMonthsBackForPatAppointmentsSearch");
				}
			}
		}

		/// <summary>
		/// Returns this same object, typed as the working-hours parent interface.
		/// </summary>
		public IWorkingHoursModelParent OldWorkingHoursParent
		{
			get
			{
				return this;
			}
		}

		public OrientationSwitchModel OrientationSwitchModel
		{
			get
			{
				return orientationSwitchModel;
			}
		}

		public bool? Overlap
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.Overlap;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.Overlap = value;
					OnPropertyChanged("Overlap");
				}
			}
		}

		/// <summary>
		/// The setter raises the notification for PatientNoteEnabled rather than for PatientNote,
		/// so bindings on that name are the ones refreshed.
		/// </summary>
		public bool? PatientNote
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.PatientNote;
				}
				return response;
			}
			set
			{
				Config.PatientNote = value;
				OnPropertyChanged("PatientNoteEnabled");
			}
		}

		/// <summary>
		/// Defaults to expanded when Config or its stored value is missing.
		/// </summary>
		public bool PatientNoteControlExpanded
		{
			get
			{
				bool response = true;
				if (Config != null)
				{
					if (Config.PatientNoteControlExpanded.HasValue)
					{
						response = Config.PatientNoteControlExpanded.Value;
					}
				}
				return response; ;
			}

			set
			{
				if (Config != null)
				{
					Config.PatientNoteControlExpanded = value;
					OnPropertyChanged("PatientNoteControlExpanded");

					// Expanding or collapsing the note panel changes the derived panel-state
					// properties, so those are announced too.
					OnPropertyChanged("IsAnyInfoPanelExpanded");
					OnPropertyChanged("IsAnyInfoPanelVisible");
					OnPropertyChanged("IsAllVisibleInfoPanelExpanded");
				}
			}
		}

		public PatientNoteModel PatientNoteModel
		{
			get
			{
				return patientNoteModel;
			}
		}

		public IPatientNoteModelDataManager PatientNoteModelDataManager
		{
			get { return dataManager; }
		}

		public IPatientSearchDataManager PatientSearch
		{
			get { return dataManager; }
		}

		public bool? PatientSearchNoteDissabled
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.PatientSearchNoteDissabled;
				}
				return response;
			}
			set
			{
				Config.PatientSearchNoteDissabled = value;
			}
		}

		public IPatientSummaryDataManager PatientSummaryDataManager
		{
			get { return dataManager; }
		}


		/// <summary>
		/// Returns null when no e-services model exists, so subscribers must handle the absence of
		/// an observable.
		/// </summary>
		public IObservable<object> PendingAppsButtonClickedObservable
		{
			get
			{
				IObservable<object> response = null;
				if (eservices != null)
				{
					response = eservices.PendingAppsButtonClickedObservable;
				}
				return response;
			}
		}

		public bool? PermanentDisplayNumberOfOrders
		{
			get
			{
				bool? response = null;
				if (Config != null)
				{
					response = Config.PermanentDisplayNumberOfOrders;
				}
				return response;
			}
			set
			{
				if (Config != null)
				{
					Config.PermanentDisplayNumberOfOrders = value;
					OnPropertyChanged("PermanentDisplayNumberOfOrders");
				}
			}
		}

		/// <summary>
		/// Builds the set of pinned calendar ids from Config.SelectedCalendars plus
		/// RequestedCalendar; a HashSet keeps the requested id from being counted twice.
		/// </summary>
		public Guid[] PinnedCalendars
		{
			get
			{
				HashSet<Guid> selectedCalsIds = null;

				if (Config != null && Config.SelectedCalendars != null)
				{
					selectedCalsIds = new HashSet<Guid>(Config.SelectedCalendars.AsEnumerable());
				}
				if (selectedCalsIds == null)
				{
					selectedCalsIds = new HashSet<Guid>();
				}
				if (RequestedCalendar != null)
				{
					selectedCalsIds.Add(RequestedCalendar.Id);
				}
				// Only when nothing is selected or requested, and the logged user's calendar is
				// not deactivated, does the logged user's calendar get pinned.
				if (selectedCalsIds.Count == 0)
				{
					if (DeactivateLoggedUserCalendar != null && DeactivateLoggedUserCalendar == true)
					{
						// select nothing
					}
					else
					{
						Calendar c = LoggedUserCalendar;

						if (c != null)
						{
							// The logged user's calendar is added only when Config exists, and it
							// is also written back into Config.SelectedCalendars, so this getter
							// can change the stored settings.
							if (Config != null)
							{
								if (Config.SelectedCalendars == null || Array.IndexOf(Config.SelectedCalendars, c.Id) == -1)
								{
									Config.SelectedCalendars = (Config.SelectedCalendars ?? new Guid[0]).AsEnumerable().Union(new Guid[] { c.Id }).ToArray();
								}
								selectedCalsIds.Add(c.Id);
							}
						}
					}
				}

				// Ids are filtered through ActiveCalendars, so inactive ids are dropped and the
				// order follows ActiveCalendars; e.g. selected {A, B}, requested C and active [C,
				// A] give [C, A].
				return ActiveCalendars.Where(x => selectedCalsIds.Contains(x.Id)).Select(x => x.Id).ToArray();
			}
		} // public Guid[] PinnedCalendars
	}
}
