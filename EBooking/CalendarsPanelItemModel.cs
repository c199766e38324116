/*
 * View model for one row of a calendars panel: it keeps only a calendar Id and on every read
 * resolves the calendar, check, focus, filter and display settings from its parent. The
 * constructor subscribes a handler to the parent's PropertyChanged that translates parent property
 * names into this item's dependent property names, so bindings refresh without the item storing
 * any of that state; Dispose removes the same handler. Label builds the shown name from the
 * display-name mode, text size and scrollbar visibility, and IsVisible and LabelModels both work
 * from that Label together with the search string and colour filter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using cz.valvivex.com.EBooking;

using EbookingContract;
using EbookingContract.WorkingHours;

namespace EBooking
{
  public class CalendarsPanelItemModel:
    INotifyPropertyChanged, IDisposable, ICalendarsPanelItemLabelModelParent
  {
    public CalendarsPanelItemModel(ICalendarsPanelItemModel parent, Guid calendarId)
    {
      // The handler is kept in a field so that Dispose can unsubscribe the exact same delegate
      // instance; a new lambda would not match.
      this.parent = parent;
      this.calendarId=calendarId;
      propertyChangedHandler= (sender, e) => {
        // Maps each parent property to the item properties that depend on it, for example parent
        // "CheckedCalendars" raises "IsChecked"; parent property names not listed are ignored.
        switch (e.PropertyName) {
          case "CheckedCalendars":
            if(PropertyChanged!=null) {
              // Writes a trace line only when the ssIntf switch is enabled.
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsChecked", this.ToString(), DateTime.Now.ToString("o"), ""));
              PropertyChanged(this, new PropertyChangedEventArgs("IsChecked"));
            }
            break;
          case "MainWindowLayout":
          case "ActiveCalendars":
            if(PropertyChanged!=null) {
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "Label", this.ToString(), DateTime.Now.ToString("o"), ""));
              PropertyChanged(this, new PropertyChangedEventArgs("Label"));
            }
            break;
          case "IsFocused":
          case "FocusedItem":
            if(PropertyChanged!=null) {
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "FocusThickness", this.ToString(), DateTime.Now.ToString("o"), ""));
              PropertyChanged(this, new PropertyChangedEventArgs("FocusThickness"));
            }
            break;
          // Text size changes the label length limit, so Label changes, and IsVisible changes with
          // it because search matching runs on the shortened Label.
          case "TextSizeType":
            if(PropertyChanged!=null) {
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "TextSizeType", this.ToString(), DateTime.Now.ToString("o"), ""));
              PropertyChanged(this, new PropertyChangedEventArgs("TextSizeType"));
              PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
              PropertyChanged(this, new PropertyChangedEventArgs("Label"));
            }
            break;
          case "DisplNameType":
            if(PropertyChanged!=null) {
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "DisplNameType", this.ToString(), DateTime.Now.ToString("o"), ""));
              PropertyChanged(this, new PropertyChangedEventArgs("DisplNameType"));
              PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
              PropertyChanged(this, new PropertyChangedEventArgs("Label"));
            }
            break;
          // The label limit depends on scrollbar visibility, so the label-based properties
          // IsVisible and LabelModels are raised again.
          case "IsScrollBarVisible":
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsScrollBarVisible", this.ToString(), DateTime.Now.ToString("o"), ""));
            if(PropertyChanged!=null) {
              PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
              PropertyChanged(this, new PropertyChangedEventArgs("LabelModels"));
            }
            break;
          case "RefreshLabels":
            Trace.WriteLineIf(ssIntf.Enabled, string.Format(@"PROPERTYCHANGED|{1}|{2}|{0}|{3}", "RefreshLabels", this.ToString(), DateTime.Now.ToString("o"), ""));
            if(PropertyChanged!=null) {
              PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
            }
            break;
          case "SearchString":
            if(PropertyChanged!=null) {
              PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
              PropertyChanged(this, new PropertyChangedEventArgs("LabelModels"));
            }
            break;
          case "FilterByTimeSegmentColor":
            if(PropertyChanged!=null) {
              PropertyChanged(this, new PropertyChangedEventArgs("IsVisible"));
              PropertyChanged(this, new PropertyChangedEventArgs("LabelModels"));
            }
            break;
          case "ClickDocCalendarsWithPendingPreApps":
            if (PropertyChanged!=null) {
              PropertyChanged(this, new PropertyChangedEventArgs("IsClickDocCalendarWithoutPendingPreApps"));
              PropertyChanged(this, new PropertyChangedEventArgs("IsClickDocCalendarWithPendingPreApps"));
            }
            break;
        }
      };
      // The parent's event now references this item, so the item stays reachable from the parent
      // until Dispose is called.
      this.parent.PropertyChanged +=propertyChangedHandler;
    }

    public event PropertyChangedEventHandler PropertyChanged;
    public Guid CalendarId{
      get{
        return this.calendarId;
      }
    }

    [Bindable(true)]
    public ICommand CloseRequestedCalenCommand{
      get{
        // Created once and reused; every execution calls parent.CloseRequestedCalendar with no
        // calendar argument, so it does not depend on which item issued it.
        if(_closeRequestedCalen==null) {
          this._closeRequestedCalen= new CommandHandler(()=>{
            this.parent.CloseRequestedCalendar();
          }, true);
        }
        return _closeRequestedCalen;
      }
    }

    [Bindable(true)]
    public Thickness FocusThickness{
      get{
        Thickness res=NO_FOCUSED_THICKNESS;
        if(this.IsFocused) {
          res=FOCUSED_THICKNESS;
        }
        return res;
      }
    }

    /// <summary>
    /// Je uvedeny v this.parent.CheckedCalendars kalendar this.calendar ?
    /// Je li this.parent.CheckedCalendars null tak false
    /// </summary>
    public bool IsChecked {
      get{
        bool res=false;
        if(this.parent.CheckedCalendars!=null) {
          // True only if the resolved calendar's Id appears in the parent's CheckedCalendars
          // array.
          res=Array.Exists(this.parent.CheckedCalendars, calId=>object.Equals(calId, this.calendar.Id));
        }
        return res;
      }
      set {
        // Nothing changes locally; the getter shows the new value only after the parent updates
        // CheckedCalendars, and the "CheckedCalendars" notification then raises IsChecked.
        parent.PinCalendar(this.calendar, value);
      }
    }

    [Bindable(true)]
    public bool IsClickDocCalendarWithoutPendingPreApps{
      get{
        return IsClickDocCalendar&&!IsClickDocCalendarWithPendingPreApps;
      }
    }
    [Bindable(true)]
    public bool IsClickDocCalendarWithPendingPreApps{
      get{
        bool res=false;
        var calendarsWithPendingPreApps=parent.ClickDocCalendarsWithPendingPreApps;
        if(calendarsWithPendingPreApps!=null) {
          // Both conditions are needed: the Id must be in ClickDocCalendars (via
          // IsClickDocCalendar) and in the pending set.
          res=IsClickDocCalendar&&calendarsWithPendingPreApps.Contains(this.calendar.Id);
        }
        return res;
      }
    }

    public bool IsFocused{
      get{
        // True only while the panel itself is focused and the parent's FocusedItem is this item.
        return this.parent.IsFocused&&this.parent.FocusedItem==this;
      }
    }

    /// <summary>
    /// Is calendar logged user calendar
    /// </summary>
    /// <returns>true - user calendar // false - no user calendar</returns>
    [Bindable(true)]
    public bool IsLoggedUserCalendar{
      get{
        var res=false;
        var loggedUserCalendar=this.parent.LoggedUserCalendar;
        if(loggedUserCalendar!=null) {
          res=loggedUserCalendar.Id==this.calendar.Id;
        }
        return res;
      }
    }

    [Bindable(true)]
    public CalendarsPanelTextSizeTypes TextSizeType{
      get{
        return this.parent.TextSizeType;
      }

    }
    public CalendarsPanelDisplNameTypes DisplNameType{
      get{
        return this.parent.DisplNameType;
      }
    }
    [Bindable(true)]
    public bool IsRequestedCalendar{
      get{
        bool res=false;
        if(this.parent.RequestedCalendar!=null) {
          // Matched by Id, but forced back to false when this row is the logged user's calendar
          // and the parent's DeactivateLoggedUserCalendar is false.
          res=this.parent.RequestedCalendar.Id==this.calendar.Id;
          //hack
          if (this.IsLoggedUserCalendar&&!this.parent.DeactivateLoggedUserCalendar) {
            res=false;
          }
        }
        return res;
      }
    }

    public bool IsVisible{
      get{
        bool res=true;
        // With a non-empty colour filter the row is visible only if at least one working-hours
        // segment of this calendar has a colour in the filter; for example filter {A} with segment
        // colours {B, A} shows the row. With a null or empty filter this check passes.
        if(this.parent.FilterByTimeSegmentColor!=null&&this.parent.FilterByTimeSegmentColor.Length>0) {
          res=false;
          IEnumerable<TimeSegmentFace> calTimeSegSegmFaces=this.parent.CalendarWHTimeSegments
            .Where(x=>x.CalendarId==this.calendarId)
            .Select(x=>x.Color);
          // A calendar with no segments stays hidden while a colour filter is active.
          if (calTimeSegSegmFaces!=null&&calTimeSegSegmFaces.Count()>0) {
            foreach(var segColor in this.parent.FilterByTimeSegmentColor) {
              if(calTimeSegSegmFaces.Contains(segColor)) {
                res=true;
                break;
              }
            }
          }
        }
        bool res2=true;
        if(!string.IsNullOrEmpty(this.parent.SearchString)) {
          // The search runs on the displayed Label, which may be the short name or a truncated
          // name, and not on the full calendar name.
          res2=CalendarNameFinder.Find(this.Label, this.parent.SearchString);
        }
        // Both tests are evaluated, and the row is visible only when it passes the colour filter
        // and the search.
        return res &res2;
      }
    }

    [Bindable(true)]
    public Enum ItemModeEnum{
      get{
        itemModeEnum  res = itemModeEnum.PIN;
        // Radio mode takes priority over the requested state, and PIN is the fallback.
        if(this.parent.IsCalendarsPanelRadioMode) {
          res=itemModeEnum.RADIO;
        }
        else if(this.IsRequestedCalendar) {
          res=itemModeEnum.REQUESTED;
        }
        return res;
      }
    }

    [Bindable(true)]
    public string Label{
      get{
        string res=string.Empty;
        // ByLength starts from the full name and may switch to the short name once the length
        // limit is known.
        switch (this.DisplNameType) {
          case CalendarsPanelDisplNameTypes.ByLength:
          case CalendarsPanelDisplNameTypes.FullName:
            res=this.calendar.Name??string.Empty;
            break;
          case CalendarsPanelDisplNameTypes.ShortName:
            res=this.calendar.ShortName??string.Empty;
            break;
          default:
            break;
        }

        const int labelMaxLen_Default=25;
        const int labelMaxLen_Med=21;
        const int labelMaxLen_Med_SB=19;
        const int labelMaxLen_Norm=33;
        const int labelMaxLen_Norm_SB=30;
        const int labelMaxLen_Other=26;
        const int labelMaxLen_Other_SB=24;

        int labelMaxLen_ScrollBar=labelMaxLen_Default;
        // Limits by text size: Medium 21, or 19 with scrollbar; Normal 33, or 30 with scrollbar;
        // any other size 26, or 24 with scrollbar.
        if(this.TextSizeType==CalendarsPanelTextSizeTypes.Medium) {
          if(this.parent.IsScrollBarVisible) {
            labelMaxLen_ScrollBar=labelMaxLen_Med_SB;
          }
          else {
            labelMaxLen_ScrollBar=labelMaxLen_Med;
          }
        }
        else if (this.TextSizeType==CalendarsPanelTextSizeTypes.Normal) {
          if(this.parent.IsScrollBarVisible) {
            labelMaxLen_ScrollBar=labelMaxLen_Norm_SB;
          }
          else {
            labelMaxLen_ScrollBar=labelMaxLen_Norm;
          }
        }
        else {
          if(this.parent.IsScrollBarVisible) {
            labelMaxLen_ScrollBar=labelMaxLen_Other_SB;
          }
          else {
            labelMaxLen_ScrollBar=labelMaxLen_Other;
          }
        }

        // In ByLength mode a full name longer than the limit is replaced by the short name, which
        // is then trimmed below if it is still too long.
        if (this.DisplNameType==CalendarsPanelDisplNameTypes.ByLength&&res.Length>labelMaxLen_ScrollBar) {
          res=this.calendar.ShortName??string.Empty;
        }
        if(res.Length>labelMaxLen_ScrollBar) {
          // Keeps limit minus 2 characters and appends "...", so a trimmed label has limit plus 1
          // characters; for example a 40-character name with Normal size and no scrollbar becomes
          // 31 characters plus "...", 34 in total.
          res=res.Substring(0, labelMaxLen_ScrollBar-2)+@"...";
        }
        return res;
      }
    }

    [Bindable(true)]
    public CalendarsPanelItemLabelModel[] LabelModels{
      get{
        CalendarsPanelItemLabelModel[] resLabelModels;
        // With a search string the Label is split by CalendarNameFinder into pieces flagged as
        // matched or not; without one the whole Label becomes a single unmatched piece.
        if (!string.IsNullOrEmpty(this.parent.SearchString)) {
          CalendarNameFinder.Match[] calNameLabelInfos;
          CalendarNameFinder.Find(this.Label, this.parent.SearchString, out calNameLabelInfos);
          var calNameLabelInfoCtrlList=new List<CalendarsPanelItemLabelModel>();
          foreach(var calNameLabelInfo in calNameLabelInfos) {
            calNameLabelInfoCtrlList.Add(new CalendarsPanelItemLabelModel(calNameLabelInfo.Label, calNameLabelInfo.IsMatched, this));
          }
          resLabelModels=calNameLabelInfoCtrlList.ToArray();
        }
        else {
          resLabelModels=new CalendarsPanelItemLabelModel[] { new CalendarsPanelItemLabelModel(this.Label, false, this) };
        }
        // Every read builds new label models and disposes the ones from the previous read, so only
        // the latest array is kept alive and any caller holding an older array has disposed
        // models.
        if(this.labelModels!=null) {
          foreach (var labelModel in labelModels) {
            labelModel.Dispose();
          }
        }
        this.labelModels=resLabelModels;
        return resLabelModels;
      }
    }

    private Calendar calendar{
      get{
        // Resolved through the parent on every access; an unknown Id yields a new empty Calendar,
        // so callers never get null, and that object is not stored anywhere.
        var resCalendar=parent.GetCalendarById(this.calendarId);
        if(resCalendar==null){
          resCalendar=new Calendar();
        }
        return resCalendar;
      }
    }
    private bool IsClickDocCalendar{
      get{
        var res=false;
        Guid[] calendarsWithClickDoc=this.parent.ClickDocCalendars;
        if(calendarsWithClickDoc!=null) {
          // A null ClickDocCalendars array counts as not a ClickDoc calendar.
          res=calendarsWithClickDoc.Contains(calendar.Id);
        }
        return res;
      }
    }

    public void Dispose(){
      labelModels=null;
      // After this the item no longer receives parent notifications; it must be called with the
      // same parent that was subscribed in the constructor.
      this.parent.PropertyChanged-=propertyChangedHandler;
    }

    private readonly Guid calendarId;
    private readonly PropertyChangedEventHandler propertyChangedHandler;
    private CalendarsPanelItemLabelModel[] labelModels;
    private ICalendarsPanelItemModel parent;
    private ICommand _closeRequestedCalen;

    /// <summary>
    /// Shared by all items; FocusThickness returns one of these two values depending on IsFocused.
    /// </summary>
    private static Thickness FOCUSED_THICKNESS=new Thickness(2d);
    private static Thickness NO_FOCUSED_THICKNESS=new Thickness(0d);

    /// <summary>
    /// Trace switch named after the lower-cased class name, with default value "1", so tracing is
    /// on unless the configuration overrides it.
    /// </summary>
    private static BooleanSwitch ssIntf=new BooleanSwitch(typeof(CalendarsPanelItemModel).Name.ToLowerInvariant(), @"Protokoluje rozhranni "+typeof(CalendarsPanelItemModel), @"1");
  }
}
