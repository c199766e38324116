/*
 * Parses dates typed in short forms and formats dates for display. _ConvertToValue first tries a
 * relative expression: an optional date, a signed count and a unit letter. Anything else goes to
 * TryToGenerateDate, which turns shorthand into a full date string for DateTime.Parse to read, so
 * both steps depend on the current culture. Any exception along the way becomes an IoError.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;

namespace CxControls
{
    public class IoValidator_Date : IoValidator<System.DateTime>
    {
        public IoValidator_Date()
            : base()
        {
            Help = @"Datumový údaj ve tvaru:
            tečka       ... současné datum
            d           ... současné datum
            m           ... první den v aktuálním měsíci
            r           ... první den v aktuálním roce
            y           ... -,,-
            DD.MM.RRRR  ... úplné datum
            DD.MM       ... datum v současném roce
            DD          ... datum v současném roce a měsíci
            DDMMRR      ... zkrácený zápis
            +N          ... N dní od dneška dopředu
            -N          ... N dní od dneška dozadu
            +Nd          ... -,,-
            -Nd          ... -,,-
            +Nt         ... N týdnů od dneška dopředu
            -Nt         ... N týdnů od dneška dozadu
            +Nw         ... -,,-
            -Nw         ... -,,-
            +Nm         ... N měsíců od dneška dopředu
            -Nm         ... N měsíců od dneška dozadu
            +Nr         ... N roků od dneška dopředu
            -Nr         ... N roků od dneška dozadu
            +Ny         ... -,,-
            -Ny         ... -,,-
            DD.MM.RRRR+3m ... Zadané datum + 3 měsíce dopředu
            DDMMRR-3t ... Zadané datum - 3 týdny dozadu
            Dále je možné používat všechny možné kombinace přičítání a odčítání k zadanému datu
            ";
            Format = "dd.MM.yyyy";

        }

        /// <summary>
        /// Formats with Format, falling back to dd.MM.yy when Format is null or empty. Non-DateTime
        /// values and formatting errors show as ???.
        /// </summary>
        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            string ret = null;
            try
            {
                if (ci == null)
                    ci = System.Globalization.CultureInfo.CurrentCulture;
                if (value is System.DateTime)
                {
                    DateTime v = (System.DateTime)value;
                    string f = Format;
                    if (f == null)
                        f = "dd.MM.yy";
                    else if (f == "")
                        f = "dd.MM.yy";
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
                // The optional date part is a two-digit day, a two-digit month and a two- or
                // four-digit year, with optional dots between them. Then come an optional sign, a
                // count and a unit letter at the end of a line. For "15.03.2024+3m" the groups are
                // 15, 03, 2024, +, 3 and m; "3d" has no date part and no sign, so it means three
                // days ahead.
                Regex r = new Regex(@"((?<DATEA>[0-3][0-9])\.?(?<DATEB>[0-1][0-9])\.?(?<DATEC>(?:\d{4}|\d{2})))?(?<A>[\+\-]?)(?<B>[0-9]+)(?<C>[dtwmyrDTWMYR]$)", RegexOptions.Multiline);
                DateTime v;
                Match m = r.Match(text);
                //pokud je relativni zadani
                if (m.Success == true)
                {
                    DateTime now = DateTime.Now;
                    
                    // pokud je zadán datum, pak se převezme, jinak se vezme dnešní datum
                    if (!DateTime.TryParse(String.Format("{0}.{1}.{2}",m.Groups["DATEA"].Value,m.Groups["DATEB"].Value,
                           m.Groups["DATEC"].Value.Length == 4 
                               ? m.Groups["DATEC"].Value 
                               : "20" + m.Groups["DATEC"].Value
                           ), out now))

                        now = DateTime.Today;

                    // The count is negated for a minus sign. Week units multiply it by seven, so
                    // -2w moves 14 days back; months and years use AddMonths and AddYears.
                    int s = int.Parse(m.Groups["B"].Value);
                    //neg cislo
                    if (m.Groups["A"].Value == "-")
                        s *= -1;
                    switch (m.Groups["C"].Value.ToLower())
                    {
                        case "d":
                            v = now.AddDays(s);
                            break;
                        case "t": case "w":
                            v = now.AddDays(s * 7);
                            break;
                        case "m":
                            v = now.AddMonths(s);
                            break;
                        case "r": case "y":
                            v = now.AddYears(s);
                            break;
                        default:
                            throw new Exception();
                    }
                }
                //pokud je zadani keybordem
                else
                {
                    // Shorthand is rebuilt as a full date string and parsed back with
                    // DateTime.Parse; parse failures throw into the catch below.
                    text = TryToGenerateDate(text);
                    v = DateTime.Parse(text);
                }
                ret = v;
            }
            catch
            {
                return new IoError("Chybný formát datumového údaje.");
            }
            return ret;
        }

        /// <summary>
        /// Splits on dots and commas and picks a case by the exact text or by the number of parts.
        /// Each case builds a DateTime and returns its ToString() text. Non-numeric parts make
        /// int.Parse throw, and impossible days or months make the DateTime constructor throw; the
        /// caller turns both into an IoError.
        /// </summary>
        private static string TryToGenerateDate(string text)
        {
            string[] t = text.Split(',', '.');
            DateTime v;
            if (text == "" || text == "." || text == ",")
            {
                v = DateTime.Today;
                text = v.ToString();
            }
            #region +,- jako jednotkový parametr
            else if (text.Substring(0, 1) == "+" || text.Substring(0, 1) == "-")
            {
                // A leading sign means days from today: "+5" is five days ahead and "-1" is
                // yesterday. The empty case above runs first, so Substring always has a character
                // here.
                int s = int.Parse(text);
                v = DateTime.Today;
                v = v.AddDays(s);
                text = v.ToString();
            }
            #endregion

            #region d yrm jako jednotkový parametr
            else if (text == "d")
            {
                v = DateTime.Today;
                text = v.ToString();
            }
            else if (text == "y" || text == "r")
            {
                // y and r give 1 January of this year; m, below, gives the first of this month.
                v = DateTime.Today;
                v = new DateTime(v.Year, 1, 1);
                text = v.ToString();
            }
            else if (text == "m")
            {
                v = DateTime.Today;
                v = new DateTime(v.Year, v.Month, 1);
                text = v.ToString();
            }
            #endregion

            #region 1 parameter
            else if (t.Length == 1)
            {
                //neg cislo
                int t0 = int.Parse(t[0]);
                if (t0 <= 0)
                    throw new Exception("Invalid date format");
                int d = 0;
                int m = 0;
                int y = 0;
                // One number is read by its size. Below 100 it is a day of this month ("7"). Below
                // 10000 it is DDMM of this year: "1503" is 15 March, and "0503" parses as 503, so
                // 5 March. Below 1000000 it is DDMMYY in the current century ("150324"). Below
                // 100000000 it is DDMMYYYY: "15032024" gives day 15, month 3, year 2024.
                if (t0 < 100)
                {
                    d = t0;
                    v = DateTime.Today;
                    m = v.Month;
                    v = DateTime.Today;
                    y = v.Year;
                }
                else if (t0 < 10000)
                {
                    d = (t0 / 100) % 100;
                    m = t0 % 100;
                    v = DateTime.Today;
                    y = v.Year;
                }
                else if (t0 < 1000000)
                {
                    d = (t0 / 10000) % 100;
                    m = (t0 / 100) % 100;
                    v = DateTime.Today;
                    y = (v.Year / 100) * 100 + (t0 % 100);
                }
                else if (t0 < 100000000)
                {
                    d = (t0 / 1000000) % 10000;
                    m = ((t0 / 10000) % 100);
                    y = t0 % 10000;
                }
                else
                    throw new Exception("Invalid date format");
                v = new System.DateTime(y, m, d);
                text = v.ToString();
            }
            #endregion

            #region 2 parametry
            else if (t.Length == 2)
            {
                int t0 = int.Parse(t[0]);
                //neg cislo
                if (t0 <= 0)
                    throw new Exception();
                // Two parts are day and month of the current year, so "15.3" is 15 March. Only the
                // last two digits of the day count.
                int d = t0 % 100;
                int m = int.Parse(t[1]);
                //neg cislo
                if (m <= 0)
                    throw new Exception();
                m = (m) % 100;
                v = DateTime.Today;
                v = new DateTime(v.Year, m, d);
                text = v.ToString();
            }
            #endregion

            #region 3 parametry
            else if (t.Length == 3)
            {
                int d = int.Parse(t[0]);
                //neg cislo
                if (d <= 0)
                    throw new Exception();
                d = (d % 100);
                int m = int.Parse(t[1]);
                //neg cislo
                if (m <= 0)
                    throw new Exception();
                m = (m ) % 100;
                int y = int.Parse(t[2]);
                //neg cislo
                if (y <= 0)
                    throw new Exception();
                // A year under 100 joins the current century and one under 1000 the current
                // millennium, so "1.2.24" is 1 February of year 24 of the current century.
                if (y < 100)
                {
                    v = DateTime.Today;
                    y = (v.Year / 100) * 100 + y;
                }
                else if (y < 1000)
                {
                    v = DateTime.Today;
                    y = (v.Year / 1000) * 1000 + y;
                }
                v = new DateTime(y, m, d);
                text = v.ToString();
            }
            #endregion
            return text;
        }
    }
}
