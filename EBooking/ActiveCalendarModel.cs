/*
 * Presents the calendar that is selected on top, and the column layout, from a parent model to a
 * WPF view. The constructor subscribes to the parent's PropertyChanged and re-raises the parent's
 * TopSelectedCalendar and MainWindowLayout changes under this model's own derived property names.
 * Derived values are computed on each read from the parent's current state, so nothing is cached
 * here. The private visualPlacement struct maps a window layout to a column width and a
 * visibility. Dispose must be called to detach from the parent.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using cz.valvivex.com.EBooking;

namespace EBooking
{
  public class ActiveCalendarModel : INotifyPropertyChanged, IDisposable
  {
    /// <summary>
    /// Kept in a field so that Dispose can unsubscribe the very same delegate instance that the
    /// constructor attached.
    /// </summary>
    private readonly PropertyChangedEventHandler propertyChangedHandler;
    private IActiveCalendarModelParent parent;
    /// <summary>
    /// The switch's default value is "1", so tracing is on unless configuration turns it off; the
    /// switch name is the lower-cased class name.
    /// </summary>
    private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActiveCalendarModel).Name.ToLowerInvariant(), string.Concat("Protokoluje rozhranni ", typeof(ActiveCalendarModel).ToString()), "1");

    /// <summary>
    /// Raised by PopCalendarSelection with no arguments; this model only forwards it.
    /// </summary>
    public event Action PopCalendarSelectionEvent;
    public event PropertyChangedEventHandler PropertyChanged;
    
    #region ConstrDestr

    public ActiveCalendarModel(IActiveCalendarModelParent parent)
    {
      this.parent = parent;

      // Maps parent property names to the names of this model's dependent properties, so bindings
      // re-read them.
      propertyChangedHandler = new PropertyChangedEventHandler((s, e) =>
      {
        switch (e.PropertyName)
        {
          // The name and the tooltip both read parent.TopSelectedCalendar, so both are refreshed.
          case "TopSelectedCalendar":
            if (PropertyChanged != null)
            {
              var prop = "TopSelectedCalendarName";
              // Trace line layout is PROPERTYCHANGED|instance|round-trip timestamp|property|empty
              // field.
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(System.Globalization.CultureInfo.InvariantCulture, "PROPERTYCHANGED|{1}|{2}|{0}|{3}", prop, this, DateTime.Now.ToString("o"), string.Empty));
              PropertyChanged(this, new PropertyChangedEventArgs(prop));

              var prop1 = nameof(this.TopSelectedCalendarTooltip);
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(System.Globalization.CultureInfo.InvariantCulture, "PROPERTYCHANGED|{1}|{2}|{0}|{3}", prop1, this, DateTime.Now.ToString("o"), string.Empty));
              PropertyChanged(this, new PropertyChangedEventArgs(prop1));
            }

            break;

          // Layout affects visibility, width and name shortening, so all three are re-raised.
          case "MainWindowLayout":
            if (PropertyChanged != null)
            {
              var prop1 = "ControlVisible";
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(System.Globalization.CultureInfo.InvariantCulture, "PROPERTYCHANGED|{1}|{2}|{0}|{3}", prop1, this, DateTime.Now.ToString("o"), string.Empty));
              PropertyChanged(this, new PropertyChangedEventArgs(prop1));

              var prop2 = nameof(this.ColumnWidth);
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(System.Globalization.CultureInfo.InvariantCulture, "PROPERTYCHANGED|{1}|{2}|{0}|{3}", prop2, this, DateTime.Now.ToString("o"), string.Empty));
              PropertyChanged(this, new PropertyChangedEventArgs(prop2));

              var prop3 = "TopSelectedCalendarName";
              Trace.WriteLineIf(ssIntf.Enabled, string.Format(System.Globalization.CultureInfo.InvariantCulture, "PROPERTYCHANGED|{1}|{2}|{0}|{3}", prop3, this, DateTime.Now.ToString("o"), string.Empty));
              PropertyChanged(this, new PropertyChangedEventArgs(prop3));
            }
            break;
          default:
            break;
        }
      });

      // From here on, the parent's event list holds this instance until Dispose removes the
      // handler.
      this.parent.PropertyChanged += propertyChangedHandler;
    }
    #endregion ConstrDestr
    #region Properties   
    public int AnimationTime
    {
      get { return this.parent.AnimationTime; }
    }
    public ICalendarSearch CalendarSearch
    {
      get { return this.parent; }
    }
    [Bindable(true)]
    public double ColumnWidth
    {
      // A new placement is built on each read, for example Wide259x192 yields 81 and any layout
      // not listed in the struct yields 263.
      get { return new visualPlacement(parent.MainWindowLayout).ColumnWidth; }
    }
    [Bindable(true)]
    public Visibility ControlVisible
    {
      get { return new visualPlacement(parent.MainWindowLayout).IsVisible ? Visibility.Visible : Visibility.Collapsed; }
    }
    [Bindable(true)]
    public string TopSelectedCalendarName
    {
      get
      {
        var topSelectedCalendar = this.parent.TopSelectedCalendar;
        if (topSelectedCalendar != null)
        {
          // Only the three narrow Wide layouts shorten the name; every other layout shows the full
          // name.
          switch (this.parent.MainWindowLayout)
          {
            case MainWindowModel.MainWindowLayouts.Wide261x119:
            case MainWindowModel.MainWindowLayouts.Wide259x162:
            case MainWindowModel.MainWindowLayouts.Wide259x192:
              if (string.IsNullOrWhiteSpace(topSelectedCalendar.Abbrev))
              {
                // An abbreviation that is not blank wins; otherwise names longer than 6 characters
                // are cut to 5 plus the ellipsis, so a 9-character name becomes its first 5
                // characters followed by "…", 6 characters in total.
                return topSelectedCalendar.Name.Length > 6 ? topSelectedCalendar.Name.Substring(0, 6 - "…".Length) + "…" : topSelectedCalendar.Name;
              }
              else
              {
                return topSelectedCalendar.Abbrev;
              }
            default:
              return topSelectedCalendar.Name;
          }
        }

        // With no selected calendar, both the name and the tooltip are empty strings.
        return string.Empty;
      }
    }
    [Bindable(true)]
    public string TopSelectedCalendarTooltip
    {
      get
      {
        var topSelectedCalendar = this.parent.TopSelectedCalendar;
        
        // The tooltip always shows the full name, even when the label is shortened.
        return topSelectedCalendar!=null?topSelectedCalendar.Name:string.Empty;
      }
    } 
    #endregion Properties
    #region Methods
    public void Dispose()
    {
      // Detaches the handler added in the constructor; afterwards no change from the parent
      // reaches this model's subscribers.
      this.parent.PropertyChanged -= propertyChangedHandler;
    }
    public void FocusCalendarControl()
    {
      this.parent.FocusCalendarControl();
    }
    public void SetActiveCalendar(Calendar calendar)
    {
      // The label refreshes only when the parent reports TopSelectedCalendar through its
      // PropertyChanged event, which the constructor's handler relays.
      this.parent.TopSelectedCalendar = calendar;
    }
    internal void PopCalendarSelection()
    {
      if (this.PopCalendarSelectionEvent != null)
        this.PopCalendarSelectionEvent.Invoke();
    }
    #endregion Methods

    #region nondables
    /// <summary>
    /// Value computed from the layout alone; the two switches decide visibility and width
    /// independently.
    /// </summary>
    private struct visualPlacement
    {
      public readonly double ColumnWidth;
      public readonly bool IsVisible;

      public visualPlacement(MainWindowModel.MainWindowLayouts mainWindowLayout)
      {
        // Defaults apply to every layout not named in the cases below.
        IsVisible = true;
        ColumnWidth = 263d;

        // Hidden for CompressedHidden, Wide261x119 and Wide259x162; Wide259x192 stays visible.
        switch (mainWindowLayout)
        {
          case MainWindowModel.MainWindowLayouts.CompressedHidden:
          case MainWindowModel.MainWindowLayouts.Wide261x119:
          case MainWindowModel.MainWindowLayouts.Wide259x162:
            IsVisible = false;
            break;
          default:
            break;
        }
        // The narrow 81-unit column also covers Wide259x192, which is visible.
        switch (mainWindowLayout)
        {
          case MainWindowModel.MainWindowLayouts.CompressedHidden:
          case MainWindowModel.MainWindowLayouts.Wide261x119:
          case MainWindowModel.MainWindowLayouts.Wide259x162:
          case MainWindowModel.MainWindowLayouts.Wide259x192:
            ColumnWidth = 81d;
            break;
          default:
            ColumnWidth = 263d;
            break;
        }
      }
    }
    #endregion nondables
  }
}
