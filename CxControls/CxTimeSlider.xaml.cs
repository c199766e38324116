/*
 * Lets the user pick a time of day with an hour slider and a minute slider. Picking a value on
 * either slider joins it with the other slider's current value into a `TimeSpan`, and raises
 * `SelectedTime` with it. The close button closes the hosting window or popup only when
 * `_IsMyWndReady` allows it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace CxControls
  {
  /// <summary>
  /// vybiratko pro cas
  /// 
  /// 23.12.2019 vytvoreno
  /// 
  /// </summary>
  public partial class CxTimeSlider:UserControl
    {
    public CxTimeSlider ()
      {
      InitializeComponent();
      }


    /// <summary>
    /// Potvrzeni vyberu
    /// </summary>
    public delegate void ChangeEventCallback (Object sender,TimeSpan time);
    public event ChangeEventCallback SelectedTime;
    public TimeSpan Time
      {
      // Seconds are always 0; the result is built only from the two slider values.
      get { return new TimeSpan(cxSliderHour.Value,cxSliderMin.Value,0); }
      set
        {
        // Only the `Hours` and `Minutes` components are kept. For example, 1.02:30:45 sets hour 2
        // and minute 30; the day and the seconds are dropped.
        cxSliderHour.Value = value.Hours;
        cxSliderMin.Value = value.Minutes;
        }
      }
    /// <summary>
    /// po zmene scaly
    /// </summary>
    public void Refresh ()
      {
      // Rebuilds both slider scales. Call this after the scale settings change.
      cxSliderHour.CreateScale();
      cxSliderMin.CreateScale();
      }

    private void closeBt_Click (object sender,RoutedEventArgs e)
      {
      if(this._IsMyWndReady()) this._QuitMyWnd();
      }

    private void hour_SelectedValue (object sender,int val)
      {
      // Takes the newly chosen hour and the minute slider's current value. For example, choosing 9
      // while the minutes show 15 raises 09:15:00.
      TimeSpan ts = new TimeSpan(val,cxSliderMin.Value,0);
      if(SelectedTime != null) SelectedTime(this,ts);
      }

    private void min_SelectedValue (object sender,int val)
      {
      TimeSpan ts = new TimeSpan(cxSliderHour.Value,val,0);
      if(SelectedTime != null) SelectedTime(this,ts);
      }
    }
  }
