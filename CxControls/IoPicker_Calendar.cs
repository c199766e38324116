/*
 * Date picker with a CxDatePicker in picker mode as its content. Choosing a day stores it as Value
 * and closes the window, and a DateTime assigned to Value is pushed back into the calendar's
 * selected day.
 */
using CxLibrary;
using System;
using System.Windows.Media;

namespace CxControls
  {
  public class IoPicker_Calendar: IoPicker
    {
    CxControls.Picker.CxDatePicker WpfContent;

    public IoPicker_Calendar()
      {
      // This handler is subscribed before WpfContent exists, hence the null check; values that are
      // not a DateTime are ignored.
      ValueChanged += ( sender, val ) =>
      {
        if ( val != null && val is DateTime && WpfContent != null )
          WpfContent.SelectedDayDate = (DateTime)val;
      };
      WpfContent = new CxControls.Picker.CxDatePicker();
      WpfContent.IsPickerMode = true;
      Content = WpfContent;
      WpfContent.SelectDate += new Picker.CxDatePicker.ChangeEventCallback( WpfContent_SelectDate );
      }

    public override System.Windows.Controls.Image Icon
      {
      get
        {
        return GetIoIcon( Colors.LightSteelBlue );
        }
      }

    public void SetDate( DateTime date )
      {
      var wpf = WpfContent;
      if ( wpf != null )
        wpf.SelectedDayDate = date;
      }

    internal override System.Windows.Controls.Image GetIoIcon( Color col )
      {
      System.Windows.Controls.Image img = new System.Windows.Controls.Image();
      img.Source = _Extensions.ConvertPbgra32Color( _Extensions.ImageSourceFromEmbededRes( "CxBasic.CxTextBox.Icons.calendar.png" ), Colors.Black, col );

      img.SnapsToDevicePixels = true;
      img.Stretch = Stretch.None;
      return img;
      }

    /// <summary>
    /// Value is set before Quit, so the window closes with the chosen date, which Quit passes on
    /// because its own argument is null.
    /// </summary>
    private void WpfContent_SelectDate( object sender, DateTime date )
      {
      Value = date;
      Quit();
      }
    }

  }
