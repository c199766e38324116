/*
 * Reads and formats times of day. Input is split on colons, dots, commas and spaces. One part is
 * read as compact digits, two as hours and minutes, and three with seconds, each kept within clock
 * range. The chosen case prints a TimeSpan, TimeSpan.Parse reads it back, and any exception
 * becomes an IoError.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace CxControls
{
    public class IoValidator_Time : IoValidator<System.TimeSpan>
    {
        public IoValidator_Time()
            : base()
        {
            Help = "Časový údaj ve tvaru:        \rtečka\t... současný čas\rHH:MM\t... HH hodiny\r\t... MM minuty";
            Format = "hh\\:mm";
        }

        /// <summary>
        /// Same fallbacks as for durations: hh:mm for a null Format, hh:mm:ss for an empty one, and
        /// ??? for other types or errors.
        /// </summary>
        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            string ret = null;
            try
            {
                if (ci == null)
                    ci = System.Globalization.CultureInfo.CurrentCulture;
                if (value is System.TimeSpan)
                {
                    TimeSpan v = (System.TimeSpan)value;
                    string f = Format;
                    if (f == null)
                        f = "hh\\:mm";
                    else if (f == "")
                        f = "hh\\:mm\\:ss";
                    ret = v.ToString(f, ci);
                }
                else
                    ret = "???";
            }
            catch
            {
                ret = "???";
            }
            return ret;
        }

        protected override object _ConvertToValue(string text, System.Globalization.CultureInfo ci = null)
        {
            object ret = null;
            try
            {
                string[] t = text.Split(':'
                                    , '.'
                                    , ','
                                    , ' '
                                    );
                int h = 0;
                int m = 0;
                int s = 0;
                // Empty text, a dot or a comma means the current time, seconds and fractions
                // included. This test runs before the part count, so "." isn't read as two empty
                // parts.
                if (text == "" || text == "." || text == ",")
                    text = System.DateTime.Now.TimeOfDay.ToString();
                #region 1 parameter
                else if (t.Length == 1)
                {
                    // One part is tried in order. Exactly four digits are HHMM ("0930" is 9:30).
                    // Below 24 it is whole hours ("7" is 7:00). Next, hour digits plus one
                    // tens-of-minutes digit ("73" is 7:30, "175" is 17:50). Last, HMM or HHMM
                    // ("245" is 2:45, "930" is 9:30). The four-digit test comes first, so "0230"
                    // is 2:30 and not 23:00 from the third rule.
                    int t0 = int.Parse(t[0]);
                    //neg cislo
                    if (t0 < 0)
                        throw new Exception();
                    //musí to být HHMM
                    //HH < 24
                    //MM < 60
                    //povolený zápis, když jsou HH MM nebo zapsané prvím znakem, tj H X nebo H X X nebo H X X X
                    if (t[0].Length == 4 && t0 / 100 < 24 && t0 % 100 < 60)
                    {
                        h = t0 / 100;
                        m = (t0 % 100);
                    }
                    else if (t0 < 24)
                        h = t0;
                    else if (t0 / 10 < 24 && t0 % 10 < 6)
                    {
                        h = t0 / 10;
                        m = (t0 % 10) * 10;
                    }
                    else if (t0 / 100 < 24 && t0 % 100 < 60)
                    {
                        h = t0 / 100;
                        m = (t0 % 100);
                    }
                    else
                        throw new Exception();
                    text = (new System.TimeSpan(h, m, s)).ToString();
                }
                #endregion

                #region 2 parametry
                else if (t.Length == 2)
                {
                    // Two parts are hours and minutes, so "9.5" is 9:05 and "14 30" is 14:30.
                    h = int.Parse(t[0]);
                    if (h < 0 || h >= 24)
                        throw new Exception();

                    m = int.Parse(t[1]);
                    if (m < 0 || m >= 60)
                        throw new Exception();
                    s = 0;
                    text = (new System.TimeSpan(h, m, s)).ToString();
                }
                #endregion

                #region 3 parametry
                else if (t.Length == 3)
                {
                    // Three parts add seconds, each checked against clock limits, so "8:05:30"
                    // stays 8:05:30.
                    h = int.Parse(t[0]);
                    //neg cislo
                    if (h < 0)
                        throw new Exception();
                    if (h >= 24)
                        throw new Exception();
                    h %= 100;
                    m = int.Parse(t[1]);
                    //neg cislo
                    if (m < 0)
                        throw new Exception();
                    if (m >= 60)
                        throw new Exception();
                    m %= 100;
                    s = int.Parse(t[2]);
                    //neg cislo
                    if (s < 0)
                        throw new Exception();
                    if (s >= 60)
                        throw new Exception();
                    s %= 100;
                    text = (new System.TimeSpan(h, m, s)).ToString();
                }
                #endregion
                // Parses the TimeSpan text built above; with more than three parts, the typed text
                // itself is parsed.
                ret = System.TimeSpan.Parse(text);
            }
            catch
            {
                return new IoError("Chybný formát časového údaje.");
            }
            return ret;
        }
    }
}
