/*
 * Reads and formats durations. Input is split on colons, and each part count has its own rules.
 * The chosen case builds a TimeSpan and prints it, and the final TimeSpan.Parse reads it back,
 * with any exception reported as an IoError. Minutes and hours beyond their usual range carry
 * over, so a duration can exceed a day.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace CxControls
{
    /// <summary>
    /// TimeSpan
    /// </summary>
    [Serializable]
    public class IoValidator_Span : IoValidator<System.TimeSpan>
    {
        public IoValidator_Span()
            : base()
        {
            Help = "Doba trvání ve tvaru:        \rHH:MM\t... HH hodiny\r\t... MM minuty";
            Format = "hh\\:mm";
        }
        /// <summary>
        /// Formats with Format, falling back to hh:mm for a null Format and hh:mm:ss for an empty
        /// one. The hh specifier shows only the hours part below a full day, so whole days are not
        /// shown.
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
                string[] t = text.Split(':');
                // Empty text, a lone dot or a lone comma leaves text empty, and TimeSpan.Parse of
                // empty text throws, so the result is an IoError.
                if (text == "" || text == "." || text == ",")
                    text = "";
                #region 1 parameter
                else if (t.Length == 1)
                {
                    int t0 = int.Parse(t[0]);
                    //neg cislo
                    if (t0 < 0)
                        throw new Exception();
                    int h = 0;
                    int m = 0;
                    int s = 0;
                    // One number below 100 is minutes, so "45" is 0:45 and "90" becomes 1:30.
                    // Below 2400 it is HHMM, so "130" is 1:30 and "1275" is 13:15. Larger numbers
                    // are rejected.
                    if (t0 < 100)
                    {
                        h = 0;
                        m = t0;
                        s = 0;
                    }
                    else if (t0 < 2400)
                    {
                        h = (t0 / 100) % 100;
                        m = t0 % 100;
                        s = 0;
                    }
                    else
                        throw new Exception();
                    text = (new System.TimeSpan(h, m, s)).ToString();
                }
                #endregion

                #region 2 parametry
                else if (t.Length == 2)
                {
                    int t0 = int.Parse(t[0]);
                    //neg cislo
                    if (t0 < 0)
                        throw new Exception();
                    // Hours are not limited and minutes carry over: "30:15" is one day and 6:15,
                    // and "1:75" is 2:15.
                    int h = t0;
                    int m = int.Parse(t[1]);
                    //neg cislo
                    if (m < 0)
                        throw new Exception();
                    m = (m) % 100;
                    int s = 0;
                    text = (new System.TimeSpan(h, m, s)).ToString();
                }
                #endregion

                #region 3 parametry
                else if (t.Length == 3)
                {
                    // With seconds given, all three parts must be in clock range: hours below 24,
                    // minutes and seconds below 60.
                    int h = int.Parse(t[0]);
                    //neg cislo
                    if (h < 0)
                        throw new Exception();
                    if (h >= 24)
                        throw new Exception();
                    h = h % 100;
                    int m = int.Parse(t[1]);
                    //neg cislo
                    if (m < 0)
                        throw new Exception();
                    if (m >= 60)
                        throw new Exception();
                    m = (m) % 100;
                    int s = int.Parse(t[2]);
                    //neg cislo
                    if (s < 0)
                        throw new Exception();
                    if (s >= 60)
                        throw new Exception();
                    s = (s) % 100;
                    text = (new System.TimeSpan(h, m, s)).ToString();
                }
                #endregion
                // The rebuilt text is in TimeSpan's own format, which this parse reads back. With
                // more than three parts, the typed text reaches the parse unchanged.
                ret = System.TimeSpan.Parse(text);
            }
            catch
            {
                return new IoError("Chybný formát času doby trvání.");
            }
            return ret;
        }
    }
}
