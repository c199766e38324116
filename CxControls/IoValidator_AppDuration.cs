using System;
using System.Globalization;

namespace CxControls
  {
  /// <summary>
  /// Validátor pro zadávání délky objednávek.
  /// Umožňuje nastavit max přípustnou délku objednávky v závislosti na konci pracovní doby, nebo začátku další objednávky. 
  /// </summary>
  public class IoValidator_AppDuration: IoValidator<int>
    {


    public IoValidator_AppDuration()
      {
      Help = "Délka objednávky.";
      Format = "#0";
      }

    int maxDurationToEndOfWorkingHours;
    int maxDurationToMidnight;
    int maxDurationToOverlap;
    string errMessage = "";
    bool isSaveEnabled = true;
    int validatorValue;

    public event EventHandler validationCompleted;

    /// <summary>
    /// Obsahuje chybovou hlášku.
    /// </summary>
    public string ErrMessage
      {
      get { return errMessage; }
      }
    /// <summary>
    /// Pokud je hodnota true, pak lze objednávku uložit i v případě, že je neplatná.
    /// </summary>
    public bool IsSaveEnabled
      {
      get { return isSaveEnabled; }
      }

    /// <summary>
    /// Maximální délka zadané objednávky v závislosti na konci pracovní doby.
    /// </summary>
    public int MaxDurationToEndOfWorkingHours
      {
      get { return maxDurationToEndOfWorkingHours; }
      set { maxDurationToEndOfWorkingHours = value; }
      }

    /// <summary>
    /// Maximální možná délka objednávky v závislosti na půlnoci.
    /// </summary>
    public int MaxDurationToMidnight
      {
      get { return maxDurationToMidnight; }
      set { maxDurationToMidnight = value; }
      }

    /// <summary>
    /// Maximální délka nové ovjednávky v závislosti na začátku další objednávky.
    /// </summary>
    public int MaxDurationToOverlap
      {
      get { return maxDurationToOverlap; }
      set { maxDurationToOverlap = value; }
      }

    public int ValidatorValue
      {
      get { return validatorValue; }
      }


    protected override object _ConvertTextOnTheFly( ref string text, object value = null )
      {
      int valueInt;
      bool res = int.TryParse( text, out valueInt );
      object result = "";

      if ( !res || valueInt < 0 )
        {
        if ( text != "" && value != null )
          {
          text = value.ToString();
          int prevValue;
          if ( int.TryParse( text, out prevValue ) )
            validatorValue = prevValue;
          }

        result = null;
        }
      else
        {
        if ( valueInt > maxDurationToEndOfWorkingHours )
          {
          isSaveEnabled = true;
          errMessage = "Objednávka neleží v pracovní době!";
          validatorValue = valueInt;
          result = new IoError( "Objednávka neleží v pracovní době!" );
          }
        if ( valueInt > MaxDurationToOverlap )
          {
          isSaveEnabled = true;
          errMessage = "Přesah do další objednávky!";
          validatorValue = valueInt;
          result = new IoError( "Přesah do další objednávky!" );
          }
        if ( valueInt > MaxDurationToMidnight )
          {
          isSaveEnabled = false;
          errMessage = "Objednávka zasahuje do dalšího dne!";
          result = new IoError( "Objednávka zasahuje do dalšího dne!" );
          validatorValue = MaxDurationToMidnight;
          text = MaxDurationToMidnight.ToString();
          }

        if ( (result is IoError) == false )
          {
          isSaveEnabled = true;
          errMessage = "";
          text = valueInt.ToString();
          validatorValue = valueInt;
          result = valueInt;
          }
        }

      if ( validationCompleted != null )
        validationCompleted( this, new EventArgs() );

      return result;
      }

    protected override string _ConvertToText( object value, CultureInfo ci = null )
      {
      if ( value == null )
        return "";
      return value.ToString();
      }

    protected override object _ConvertToValue( string text, CultureInfo ci = null )
      {
      return text;
      }

    }
  }
