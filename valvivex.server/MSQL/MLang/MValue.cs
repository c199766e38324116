/*
 * Holds one MLang value, either a decimal number or a text, tagged by Type; a text that parses as
 * a number is stored as a number. Numbers compare before texts. A value renders in three forms:
 * raw text, quoted MLang source, or the signed form from ToString.
 */
using System;
using System.Globalization;

namespace MSQL.MLang
{
  public struct MValue : IExpression, IArgument, IComparable, IComparable<MValue>
  {
    public readonly decimal Number;
    public readonly string Text;
    public readonly KeyType Type;

    public MValue(decimal number)
    {
      this.Number = number;
      this.Text = null;
      this.Type = KeyType.Number;
    }

    /// <summary>
    /// NumberStyles.Number with the invariant culture accepts surrounding whitespace, a sign, a '.'
    /// decimal point and ',' group separators, so "1,000" becomes the number 1000, while "" stays
    /// text.
    /// </summary>
    public MValue(string text)
    {
      decimal number;
      if (decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out number))
      {
        this.Number = number;
        this.Text = null;
        this.Type = KeyType.Number;
      }
      else
      {
        this.Text = text;
        this.Type = KeyType.Text;
        this.Number = default(decimal);
      }
    }

    public bool EmptyString
    {
      get
      {
        return (this.Type == KeyType.Text && this.Text.Length == 0);
      }
    }

    public decimal AsNumber()
    {
      decimal retval;
      switch (this.Type)
      {
        case KeyType.Text:
          // Text that is not numeric makes Convert.ToDecimal throw a FormatException.
          retval = Convert.ToDecimal(this.Text, CultureInfo.InvariantCulture);
          break;
        case KeyType.Number:
          retval = this.Number;
          break;
        default:
          throw new InvalidOperationException();
      }

      return retval;
    }

    public string AsText()
    {
      string retval;
      switch (this.Type)
      {
        case KeyType.Text:
          retval = this.Text;
          break;
        case KeyType.Number:
          retval = this.Number.ToString(CultureInfo.InvariantCulture);
          break;
        default:
          throw new InvalidOperationException();
      }

      return retval;
    }

    public int CompareTo(object obj)
    {
      return MValue.Compare(this, obj);
    }

    public int CompareTo(MValue other)
    {
      return MValue.Compare(this, other);
    }

    public string ToMsmString()
    {
      string sAsText = "";

      switch (Type)
      {
        case KeyType.Text:
          // Quotes inside the text are doubled, the form ctiText reads back: a"b becomes "a""b".
          sAsText = String.Format("\"{0}\"", Text.Replace("\"", "\"\""));
          break;
        case KeyType.Number:
          sAsText = Number.ToString(CultureInfo.InvariantCulture);
          break;
      }
      return sAsText;
    }

    public override string ToString()
    {
      string retval;
      switch (this.Type)
      {
        case KeyType.Text:
          retval = this.Text;
          break;
        case KeyType.Number:
          // Vždy se kvuli vnoreni do textového formátu bude znaménko plus vypisovat.
          retval = "+" + this.Number.ToString(CultureInfo.InvariantCulture);
          break;
        default:
          throw new InvalidOperationException();
      }
      return retval;
    }

    private static int Compare(Object objA, Object objB)
    {
      int result;

      // Both arguments are unboxed, so anything other than an MValue makes the cast throw
      // InvalidCastException.
      MValue a = (MValue)objA;
      MValue b = (MValue)objB;

      if (a.Type == KeyType.Number)
      {
        if (b.Type == KeyType.Number)
        {
          result = a.Number.CompareTo(b.Number);
        }
        else
        {
          // A number sorts before any text, and a text after any number; two texts use
          // culture-sensitive String.Compare.
          result = -1;
        }
      }
      else if (b.Type == KeyType.Text)
      {
        result = String.Compare(a.Text, b.Text);
      }
      else
      {
        result = 1;
      }

      return result;



    }

  }
}
