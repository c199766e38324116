/*
 * Colour picker with a ColorSelector as its content; a selection stores its Color as Value and
 * closes the window. The icon is the colors image, passed with LightSteelBlue to
 * ConvertPbgra32Color.
 */
using CxLibrary;
using System;
using System.Windows.Media;

namespace CxControls
  {
  public class IoPicker_Color : IoPicker
    {
    CustomWPFColorPicker.ColorSelector WpfContent;
    public IoPicker_Color()
      : base()
      {
      WpfContent = new CustomWPFColorPicker.ColorSelector();
      Content = WpfContent;
      WpfContent.SelectedColorChanged += new CustomWPFColorPicker.SelectedColorChangedHandler( colorpicker_SelectedColorChanged );
      }

    public override System.Windows.Controls.Image Icon
      {
      get
        {
        return GetIoIcon( Colors.LightSteelBlue );
        }
      }

    internal override System.Windows.Controls.Image GetIoIcon( Color col )
      {
      System.Windows.Controls.Image img = new System.Windows.Controls.Image();

      img.Source = _Extensions.ConvertPbgra32Color( _Extensions.ImageSourceFromEmbededRes( "CxBasic.CxTextBox.Icons.colors.png" ), Colors.Black, col );

      img.SnapsToDevicePixels = true;
      img.Stretch = Stretch.None;
      return img;
      }


    private void colorpicker_SelectedColorChanged( object sender, EventArgs e )
      {
      // SelectedColor is a brush; a null brush leaves Value unchanged and keeps the window open.
      var br = WpfContent.SelectedColor;
      if ( br != null )
        {
        // Stores the Color itself, not the brush.
        this.Value = br.Color;

        Quit();
        }
      }
    }
  }
