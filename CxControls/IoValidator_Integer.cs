/*
 * Validates whole numbers: _ConvertToValue parses with int.Parse and turns any failure into an
 * IoError, while _ConvertToText formats an int with Format, falling back to "#0".
 */
using System;

using CxLibrary;

namespace CxControls
{
    public class IoValidator_Integer : IoValidator<int>
    {
        public IoValidator_Integer()
        {
            Help = "Číselný údaj.";
            Format = "#0";
        }

        protected override object _ConvertToValue(string text, System.Globalization.CultureInfo ci = null)
        {
            object ret = null;
            try
            {
                // int.Parse uses the current culture and ignores ci. It allows surrounding spaces
                // and a sign, and text beyond the int range throws OverflowException, which is
                // caught like any other failure.
                ret = int.Parse(text);
            }
            catch
            {
                return new IoError("Chybný formát číselného údaje.");
            }
            return ret;
        }

        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            string ret;
            try
            {
                if (ci == null)
                    ci = System.Globalization.CultureInfo.CurrentCulture;

                // A boxed value of another numeric type, such as a long, is not an int here and
                // shows as "???".
                if (value is System.Int32)
                    ret = ((int)value).ToString(string.IsNullOrEmpty(Format) ? "#0" : Format, ci);
                else
                    ret = "???";
            }
            catch
            {
                ret = "???";
            }
            return ret;
        }
    }
}
