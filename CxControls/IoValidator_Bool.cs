/*
 * Converts between Czech yes/no text and bool for the `IoValidator` field framework. Only the
 * first character of the text is checked: "A" means true and "N" means false. Bad input returns an
 * `IoError` object and does not throw.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace CxControls
  {
  public class IoValidator_Bool:IoValidator<bool>
    {
    public IoValidator_Bool ()
      {
      // Help lines separated by `\r`, with a tab before each explanation.
      Help = "Ano\t ... souhlas\rNe\t ... nesouhlas\r";
      } // IoValidator_Bool
    protected override object _ConvertTextOnTheFly (ref string text,object value = null)
      {
      if(text == null) return null;
      if(text == "") return null;
      // `ToUpper` uses the current culture. After it, only the first character decides: both "ano"
      // and "Ahoj" become "A" and true.
      text = text.ToUpper();
      if(text.Substring(0,1) == "A")
        {
        text = "A";
        return true;
        }
      if(text.Substring(0,1) == "N")
        {
        text = "N";
        return false;
        }
      // A leading space toggles the current value, and a null value counts as false. So with no
      // value, space gives true and sets the text to "A".
      if(text.Substring(0,1) == " ")
        {
        if(value == null) value = false;
        bool r = !((bool)value);
        text = (r) ? "A" : "N";
        return r;
        }

      return new IoError("Chybný formát Ano-Ne.");
      } // _ConvertTextOnTheFly
    protected override string _ConvertToText (object value,CultureInfo ci = null)
      {
      // Any non-bool value, null included, is shown as "???".
      if(value is bool)
          if(((bool)value) == true) return "Ano";
          else return "Ne";
        else return "???";
      } // _ConvertToText    
    protected override object _ConvertToValue (string text,CultureInfo ci = null)
      {
      // `text` must not be null here. Empty text maps to false, unlike `_ConvertTextOnTheFly`,
      // where empty text gives null.
      text = text.ToUpper();
      if(text == "") return false;
      if(text.Substring(0,1) == "A") return true;
      if(text.Substring(0,1) == "N") return false;

      return new IoError("Chybný formát Ano-Ne.");
      } // _ConvertToValue        
    }
  }
