/*
 * Base for drop-down pickers: it holds a value of any type and raises ValueChanged only when a
 * newly set value differs by object.Equals. It closes its host window through Quit. Subclasses
 * supply Content and their own icon through GetIoIcon.
 */
using CxLibrary;
using System.Windows.Media;

namespace CxControls
  {
  public class IoPicker: CxPicker
    {
    public delegate void IoPicker_ValueChangedEventHandler( object sender, object value );
    public event IoPicker_ValueChangedEventHandler ValueChanged;
    public IoPicker()
      {
      Content = null;
      }


    object _value;

    public virtual System.Windows.Controls.Image Icon
      {
      get
        {
        System.Windows.Controls.Image ico = new System.Windows.Controls.Image()
          {
          SnapsToDevicePixels = true
          };
        RenderOptions.SetBitmapScalingMode( ico, BitmapScalingMode.HighQuality );
        ico.Stretch = Stretch.None;
        ico.Source = _Extensions.ImageSourceFromEmbededRes( "CxBasic.CxTextBox.Icons.down.png" );
        return ico;
        }
      }

    public virtual object Value
      {
      get
        {
        return _value;
        }

      set
        {
        // object.Equals compares boxed values by content, so setting 5 when 5 is already held
        // raises no event.
        if ( !object.Equals( value, _value ) )
          {
          _value = value;
          OnValueChanged( _value );
          }
        }
      }

    public virtual void Init( object value )
      {
      // Goes through the Value setter, so initialising also raises ValueChanged when the value
      // differs.
      Value = value;
      }

    internal virtual System.Windows.Controls.Image GetIoIcon( Color col )
      {
      System.Windows.Controls.Image img = new System.Windows.Controls.Image();
      img.Source = _Extensions.ConvertPbgra32Color( _Extensions.ImageSourceFromEmbededRes( "CxBasic.CxTextBox.Icons.down.png" ), Colors.Black, col );

      img.SnapsToDevicePixels = true;
      img.Stretch = Stretch.None;
      return img;
      }


    protected void OnValueChanged( object value )
      {
      if ( ValueChanged != null )
        ValueChanged( this, value );
      }


    /// <summary>
    /// A null argument means "close with the current Value", so null itself cannot be passed as the
    /// result this way.
    /// </summary>
    protected void Quit( object value = null )
      {
      if ( value == null )
        _Extensions._QuitMyWnd( this, Value );
      else
        _Extensions._QuitMyWnd( this, value );
      }
    }

  }
