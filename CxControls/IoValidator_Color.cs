/*
 * Validator for colours typed as text, for example #FF0000FF, which turns them into
 * System.Windows.Media.Color through ColorConverter.
 */
using System.Globalization;
using System.Windows.Media;

namespace CxControls
  {
  public class IoValidator_Color: IoValidator<System.Windows.Media.Color>
    {
    public IoValidator_Color()
      {
      Help = "Kód barvy #AARRGGBB";
      }

    protected override string _ConvertToText( object value, CultureInfo ci = null )
      {
      // Color.ToString yields the #AARRGGBB form named in Help.
      return value.ToString();
      }

    protected override object _ConvertToValue( string text, CultureInfo ci = null )
      {
      object output = null;


      // A string that ColorConverter cannot parse returns an IoError instead of throwing.
      try
        {
        output = (Color)ColorConverter.ConvertFromString( text );
        }
      catch
        {
        return new IoError( "Chybný formát barvy." );
        }

      return output;
      }
    }
  }
