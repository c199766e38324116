/*
 * Keeps a bindable list of appointments for the active patient and refreshes it when the parent
 * reports a new active patient or signals invalidated date segments. Init builds two Rx
 * subscriptions on the given Dispatcher. One throttles the triggers, queries the parent's data
 * manager and replaces the collection. The other relays parent property changes under this model's
 * own names. getPatientSummaryAppointments chooses a query by patient type (virtual by label, real
 * by an XML request), sorts the results newest first and pairs each one with its calendar. Init
 * must run before updates arrive, and Dispose ends both subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Reactive.Linq;
using cz.valvivex.com.EBooking;
using Calendar = cz.valvivex.com.EBooking.Calendar;

namespace EBooking
{
  public class ActivePatientAppSummaryModel : INotifyPropertyChanged, IDisposable
	{
    /// <summary>
    /// Tracing is on unless configuration sets the switch off; only query failures are traced.
    /// </summary>
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActivePatientAppSummaryModel).Name.ToLowerInvariant(), string.Concat("Protokoluje rozhranni ", typeof(ActivePatientAppSummaryModel).ToString()), "1");
    public event PropertyChangedEventHandler PropertyChanged;

    private readonly IActivePatientAppSummaryParent _parent;
    private IDisposable invalidatedDateSegmentRefsSubscription;
    /// <summary>
    /// The same collection instance lives for the whole model lifetime; refreshes clear and refill
    /// it rather than replacing it, so bindings keep working.
    /// </summary>
    private readonly ObservableCollection<AppDetail> _appCollection = new ObservableCollection<AppDetail>();

    public ActivePatientAppSummaryModel(IActivePatientAppSummaryParent parent)
		{
      this._parent = parent;
		}

    public AbstractPatient ActivePatient
    {
      get
      {
        return _parent.ActivePatientAbstract;
      }
    }

    [Bindable(true)]
    public ObservableCollection<AppDetail> ActivePatientAppointments
    {
      get { return _appCollection; }
    }

    [Bindable(true)]
    public bool IsExpanded
    {
      get
      {
        // With no parent the panel reports expanded; the setter then does nothing.
        bool v = true;
        if (_parent != null)
        {
          v = _parent.ActivePatientAppSummaryExpanded;
        }

        return v;
      }
      set
      {
        if (_parent != null)
        {
          _parent.ActivePatientAppSummaryExpanded = value;
        }
      }
    }

    [Bindable(true)]
    public bool IsUserControlVisible
    {
      get
      {
        bool v = false;
        // Visible only when the ES panel is closed, a patient is active and at least one
        // appointment is loaded.
        if (!_parent.IsEsPanelOpen && _parent.ActivePatientAbstract != null && ActivePatientAppointments != null && ActivePatientAppointments.Count > 0)
        {
          v = true;
        }

        return v;
      }
    }

    public double LeftInfoPannelItemWidth
    {
      get { return _parent.LeftInfoPannelItemWidth; }
    }

    public AppDetail SelectedAppointment
    {
      get { return _selectedAppointment; }
      set { _selectedAppointment = value; }
    }

    public string UCLabel
    {
      get
      {
        string v = string.Empty;
        // The label shows the loaded count, for example three appointments give "Pacient -
        // Objednávky (3)".
        v = string.Format(CultureInfo.CurrentCulture, "Pacient - Objednávky ({0})", _appCollection != null ? _appCollection.Count : 0);

        return v;
      }
    }

    public void Dispose()
    {
      // Each subscription is disposed and nulled, so calling Dispose twice is harmless.
      if (propertyChangedSubscription != null)
      {
        propertyChangedSubscription.Dispose();
        propertyChangedSubscription = null;
      }

      if (this.invalidatedDateSegmentRefsSubscription != null)
      {
        invalidatedDateSegmentRefsSubscription.Dispose();
        invalidatedDateSegmentRefsSubscription = null;
      }
    }

    private IDisposable propertyChangedSubscription;
    private AppDetail _selectedAppointment;

    public void Init(Dispatcher dispatcher)
    {
      // Parent PropertyChanged events count as triggers only when the property is ActivePatient;
      // each is reduced to a plain object so it can merge with the invalidation stream.
      var pchEvent = Observable.FromEventPattern<PropertyChangedEventArgs>(this._parent, nameof(_parent.PropertyChanged))
                                 .Where(evx => evx.EventArgs.PropertyName == nameof(this.ActivePatient))
                                 .Select(dummy => new object());

      // Throttle waits until 500 ms pass without a trigger, so a burst of invalidations causes one
      // query. The first ObserveOn runs the query builder on the dispatcher thread, where it reads
      // parent state.
      invalidatedDateSegmentRefsSubscription = pchEvent.Merge(_parent.InvalidatedDateSegmentRefs.Select(dummy => new object()))
                                                       .Throttle(TimeSpan.FromMilliseconds(500))
                                                       .ObserveOn(dispatcher)
                                                       .Select(dummy => getPatientSummaryAppointments(System.DateTime.MinValue,
                                                                                                      DateTime.Now.Date.AddYears(10))
                                                                                              .Catch((Exception ex) =>
      {
        Trace.WriteLineIf(ssIntf.Enabled, string.Format(CultureInfo.InvariantCulture, "[{0}]|GETPATIENTSUMMARYAPPOINTMENTS FAILED|{1}|{2}",
                                                       ssIntf.DisplayName, DateTime.Now.ToString("o"), ex.ToString()));
        // This null is removed by the Where after Switch.
        return Observable.Return<AppDetail[]>(null);
      }
                                                                                                   )
                                                                                             )
                                                       .Switch()
                                                       .Where(appDetails => appDetails != null)
                                                       .ObserveOn(dispatcher)
      .Subscribe(apps =>
      {
        // Replaces the whole list in result order; an empty result clears the list and hides the
        // control.
        _appCollection.Clear();
        foreach (var ap in apps)
        {
          _appCollection.Add(ap);
        }

        // Visibility and label depend on the count, so both are re-raised after each refill.
        this.OnPropertyChanged("IsUserControlVisible");
        this.OnPropertyChanged("UCLabel");
      },
      ex =>
      {
        valvivex.lib.ValvivexContainer.FailException(ex, "invalidatedDateSegmentRefsSubscription", new StackTrace(true), null, null);
      }
      );

      // Second subscription on the same parent event; it does not throttle and only re-raises the
      // matching property names on the dispatcher.
      propertyChangedSubscription = Observable.FromEventPattern<PropertyChangedEventArgs>(this._parent, nameof(_parent.PropertyChanged))
                                                .ObserveOn(dispatcher)
                                                .Subscribe(
                                                            evetAndSender =>
                                                            {
                                                              var propName = evetAndSender.EventArgs.PropertyName;
                                                              switch (propName)
                                                              {
                                                                // A new patient changes visibility and label at
                                                                // once; the list itself follows once the throttled
                                                                // query finishes.
                                                                case nameof(ActivePatient):
                                                                  this.OnPropertyChanged("IsUserControlVisible");
                                                                  this.OnPropertyChanged("UCLabel");
                                                                  break;
                                                                case nameof(_parent.IsEsPanelOpen):
                                                                  this.OnPropertyChanged("IsUserControlVisible");
                                                                  break;
                                                                case nameof(_parent.LeftInfoPannelItemWidth):
                                                                  OnPropertyChanged(nameof(LeftInfoPannelItemWidth));
                                                                  break;
                                                                case nameof(_parent.ActivePatientAppSummaryExpanded):
                                                                 OnPropertyChanged(nameof(IsExpanded));
                                                                 break;
                                                                default:
                                                                  break;
                                                              }
                                                            },
                                                            ex =>
                                                            {
                                                              valvivex.lib.ValvivexContainer.FailException(ex, "invalidatedDateSegmentRefsSubscription", new StackTrace(true), null, null);
                                                            }
                                                            );
    }
    /// <summary>
    /// Stores the detail, then passes its underlying AppointmentCli to the parent.
    /// </summary>
    public void SelectAppointmentInCalendarCntl(AppDetail appDetail)
    {
      this.SelectedAppointment = appDetail;
      _parent.SelectAppointment(SelectedAppointment.Appointment);
    }
    private static void sortApps(List<AppointmentCli> appsSorted)
    {
      // Parameters are swapped (b, a), so the order is descending: newest date first and, within
      // one day, the later start time first.
      appsSorted.Sort((b, a) =>
      {
        var date = a.Date.CompareTo(b.Date);
        if (date == 0)
        {
          return a.BeginTime.CompareTo(b.BeginTime);
        }

        return date;
      });
    }

    private void clearAppointments()
    {
      if (ActivePatientAppointments != null && ActivePatientAppointments.Count != 0)
      {
        ActivePatientAppointments.Clear();
      }
    }

    private IObservable<AppDetail[]> getPatientSummaryAppointments(DateTime startDate, DateTime endDate)
    {
      // Starts as an empty array, which is the result when no patient is active or the patient
      // type is neither virtual nor real.
      IObservable<AppDetail[]> eSprava = Observable.Return(new AppDetail[0]);
      var appSummaryDm = _parent.ActivePatientAppSummaryDataManager;
      var calendars = appSummaryDm.Calendars;
      // ToDictionary throws if two calendars share an Id; the lookup lets each appointment find
      // its calendar in constant time.
      var calendarDictionary = calendars.ToDictionary(cal => cal.Id);

      if (_parent.ActivePatientAbstract != null)
      {
        if (_parent.ActivePatientAbstract.PatientType == AbstractPatient.AbstractPatientType.Virtual)
        {
          // A virtual patient is looked up by its name as a label, with an empty Guid array and
          // false.
          eSprava = appSummaryDm.GetAppointmentsByLabelObservable(_parent.ActivePatientAbstract.PatientVirtual.Name, new Guid[0], false)
                                .Select(apps =>
                                {
                                  var appsSorted = apps.ToList();
                                  sortApps(appsSorted);

                                  return appsSorted.SelectMany(app =>
                                                               {
                                                                 Calendar calendar;
                                                                 // Appointments whose CalendarId is not among the
                                                                 // data manager's calendars are dropped from the
                                                                 // result.
                                                                 if (calendarDictionary.TryGetValue(app.CalendarId,
                                                                                                    out calendar))
                            {
                              return new[] { new AppDetail(app, calendar) };
                            }
                                                                 else
                            {
                              return new AppDetail[] { };
                            }
                                                               })
                                                        .ToArray();
                                }
                                      );
        }
        else
        {
          if (_parent.ActivePatientAbstract.PatientType == AbstractPatient.AbstractPatientType.Real)
          {
            var xDoc = new System.Xml.XmlDocument();
            // Dates go in as invariant yyyy-MM-dd, so MinValue becomes 0001-01-01; the calendar
            // element carries Guid.Empty and the patient element PatientAisId.
            xDoc.LoadXml(String.Format(CultureInfo.CurrentCulture, "<xmlParam><requestType>patientHistoryAppointments</requestType><startDate>{0}</startDate><endDate>{1}</endDate><calendar>{2}</calendar><patient>{3}</patient></xmlParam>",
                               string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}", startDate),
                               string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd}", endDate),
                               Guid.Empty,
                               _parent.ActivePatientAbstract.PatientReal.PatientAisId));

            eSprava = appSummaryDm.GetAppointmentsByXmlObservable(xDoc.DocumentElement)
                                  .Select(apps =>
                                    {
                                      var appsSorted = apps.ToList();
                                      sortApps(appsSorted);

                                      return appsSorted.SelectMany(app =>
                                      {
                                        Calendar calendar;
                                        if (calendarDictionary.TryGetValue(app.CalendarId,
                                                                           out calendar))
                                        {
                                          return new[] { new AppDetail(app, calendar) };
                                        }
                                        else
                                        {
                                          return new AppDetail[] { };
                                        }
                                      })
                                               .ToArray();
                                    }
                                          );
          }
        }
      }

      return eSprava;
    }

    private bool isRefreshNeeded(DateSegmentRef[] dsrs)
    {
      // Pairs every loaded appointment with every given segment ref and looks for one with equal
      // CalendarId and Date; true if any pair matches.
      var res = this._appCollection.Select(appDetail => appDetail.Appointment)
                               .SelectMany(app => dsrs.Select(dsr => new
                                                              {
                                                                SegmentRef = dsr,
                                                                Appointment = app
                                                              }
                                                             )
                                          )
                               .Where(appDsr => appDsr.Appointment.CalendarId == appDsr.SegmentRef.CalendarId &&
                                                appDsr.Appointment.Date == appDsr.SegmentRef.Date
                                     )
                               .FirstOrDefault();

      return res != null;
    }

    private void OnPropertyChanged(string propertyName)
    {
      // Copies the handler first so a subscriber removed between the check and the call causes no
      // null dereference.
      PropertyChangedEventHandler handler = this.PropertyChanged;
      if (handler != null)
      {
        handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
