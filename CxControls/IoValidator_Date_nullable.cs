/*
 * Turns typed date shorthand into a DateTime, and a DateTime back into text. _ConvertToValue first
 * rewrites each accepted form as a full date string, built from today's date or from the typed
 * parts, then parses that string with DateTime.Parse. Any exception along the way, whether from
 * parsing, an impossible day or month, or null text, becomes an IoError instead of escaping.
 * _ConvertToText formats the value with Format under the given culture or the current one.
 */
using System;

using CxLibrary;

namespace CxControls
{
    public class IoValidator_Date_nullable : IoValidator<DateTime>
    {
        public IoValidator_Date_nullable() : base(true)
        {
            Help = @"Datumový údaj ve tvaru:
            '' (nic)    ... nekonečno
            tečka       ... současné datum
            DD.MM.RRRR  ... úplné datum
            DD.MM       ... datum v současném roce
            DD          ... datum v současném roce a měsíci
            DDMMRR      ... zkrácený zápis
            +N          ... N dní od dneška dopředu
            -N          ... N dní od dneška dozadu";
            Format = "dd.MM.yyyy";
        }

        protected override object _ConvertToValue(string text, System.Globalization.CultureInfo ci = null)
        {
            object ret = null;
            try
            {
                // The part count decides the branch below: "15.3" gives two parts, "15.3.24" gives
                // three, and a lone number gives one.
                var sArr = text.Split(',', '.');
                // Empty text, a lone dot and a lone comma all give today. The emptiness test comes
                // first, so text[0] below never meets an empty string.
                if (text == "" || text == "." || text == ",")
                {
                    // Each branch builds its date as a string in the current culture's default
                    // format, and the same culture parses it back at the end.
                    text = DateTime.Today.ToString();
                }
                else
                if (text[0] == '+' || text[0] == '-')
                {
                    // int.Parse accepts the sign, so "+7" gives a week ahead and "-1" gives
                    // yesterday; a non-number such as "+x" throws.
                    var N = int.Parse(text);
                    text = DateTime.Today.AddDays(N).ToString();
                }else
                if (text == "d")
                {
                    // A lone d means today, y or r the first day of this year, and m the first day
                    // of this month.
                    text = DateTime.Today.ToString();
                }else
                if (text == "y" || text == "r")
                {
                    var date = DateTime.Today;
                    text = (new DateTime(date.Year, 1, 1)).ToString();
                }else
                if (text == "m")
                {
                    var date = DateTime.Today;
                    text = (new DateTime(date.Year, date.Month, 1)).ToString();
                }
                else
                if (sArr.Length == 1)
                {
                    // A lone number is read by its size. Up to two digits is a day of this month.
                    // Three or four digits are DDMM, so 503 gives day 5, month 3, because a
                    // leading zero is lost. Five or six digits are DDMMYY, seven or eight are
                    // DDMMYYYY, and zero or more than eight digits are rejected.
                    var N = int.Parse(sArr[0]);
                    if (N <= 0)
                        throw new Exception();

                    int D = 0, M = 0, Y = 0;
                    if (N < 100)
                    {
                        D = N;
                        M = DateTime.Today.Month;
                        Y = DateTime.Today.Year;
                    }
                    else if (N < 10000)
                    {
                        D = N / 100 % 100;
                        M = N % 100;
                        Y = DateTime.Today.Year;
                    }
                    else if (N < 1000000)
                    {
                        D = N / 10000 % 100;
                        M = N / 100 % 100;
                        // Example: 150324 gives D = 150324 / 10000 % 100 = 15 and M = 1503 % 100 =
                        // 3, with a year ending in 24 within the current century.
                        Y = DateTime.Today.Year / 100 * 100 + N % 100;
                    }
                    else if (N < 100000000)
                    {
                        D = N / 1000000 % 10000;
                        M = N / 10000 % 100;
                        Y = N % 10000;
                    }
                    else
                        throw new Exception();

                    // An impossible combination, such as day 31 in month 4, makes the constructor
                    // throw, which ends in the IoError.
                    text = new DateTime(Y, M, D).ToString();
                }
                else
                    if (sArr.Length == 2)
                {
                    // DD.MM falls in the current year. The % 100 keeps only the last two digits,
                    // so "115.3" is read as day 15. An empty part, as in "15.", fails int.Parse.
                    var D = int.Parse(sArr[0]);
                    if (D <= 0)
                        throw new Exception();
                    D %= 100;

                    var M = int.Parse(sArr[1]);
                    if (M <= 0)
                        throw new Exception();
                    M %= 100;

                    text = new DateTime(DateTime.Today.Year, M, D).ToString();
                }
                else
                    if (sArr.Length == 3)
                {
                    var D = int.Parse(sArr[0]);
                    if (D <= 0)
                        throw new Exception();
                    D %= 100;

                    var M = int.Parse(sArr[1]);
                    if (M <= 0)
                        throw new Exception();
                    M %= 100;

                    var Y = int.Parse(sArr[2]);
                    if (Y <= 0)
                        throw new Exception();

                    // One or two year digits are added to the current century and three digits to
                    // the current thousand-year block, so 123 keeps the leading thousands digit of
                    // the current year; four or more digits are taken as written.
                    if (Y < 100)
                    {
                        Y = DateTime.Today.Year / 100 * 100 + Y;
                    }
                    else
                    if (Y < 1000)
                    {
                        Y = DateTime.Today.Year / 1000 * 1000 + Y;
                    }

                    text = new DateTime(Y, M, D).ToString();
                }

                // Four or more separated parts skip every branch above, so the raw text reaches
                // DateTime.Parse as typed.
                ret = DateTime.Parse(text);
            }
            catch
            {
                return new IoError("Chybný formát datumového údaje.");
            }
            return ret;
        }

        /// <summary>
        /// Anything that is not a DateTime, or a Format the formatter rejects, gives "???"; an
        /// empty Format falls back to a pattern with a two-digit year.
        /// </summary>
        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            string ret;
            try
            {
                if (ci == null)
                    ci = System.Globalization.CultureInfo.CurrentCulture;

                if (value is System.DateTime)
                    ret = ((DateTime)value).ToString(string.IsNullOrEmpty(Format) ? "dd.MM.yy" : Format, ci);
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
