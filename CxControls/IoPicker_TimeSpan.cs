/*
 * Time picker with a CxTimeSlider as its content. Each time the slider reports is copied into
 * Value without calling Quit, so the window stays open after a change.
 */
using CxLibrary;
using System;
using System.Windows;
using System.Windows.Media;

namespace CxControls
  {
  public class IoPicker_TimeSpan: IoPicker
    {
    CxTimeSlider WpfContent;

    public IoPicker_TimeSpan()
      {
      WpfContent = new CxTimeSlider();
      Content = WpfContent;
      WpfContent.SelectedTime += new CxTimeSlider.ChangeEventCallback( timePicker_SelectedTime );

      }

    public override System.Windows.Controls.Image Icon
      {
      get
        {
        return GetIoIcon( Colors.LightSteelBlue );
        }
      }

    public override void Init( object value )
      {
      // Base Init sets Value first; the slider is then set only for a TimeSpan, so any other value
      // leaves the slider as it was.
      base.Init( value );

      if ( value is TimeSpan )
        WpfContent.Time = (TimeSpan)value;
      }

    internal override System.Windows.Controls.Image GetIoIcon( Color col )
      {
      System.Windows.Controls.Image img = new System.Windows.Controls.Image();
      img.Source = _Extensions.ConvertPbgra32Color( _Extensions.ImageSourceFromEmbededRes( "CxBasic.CxTextBox.Icons.clock.png" ), Colors.Black, col );

      img.SnapsToDevicePixels = true;
      img.Stretch = Stretch.None;
      return img;
      }

    private void timePicker_SelectedTime( object sender, TimeSpan time )
      {
      // Raises ValueChanged only if the time differs from the one already held.
      this.Value = time;
      }
    }
  }
