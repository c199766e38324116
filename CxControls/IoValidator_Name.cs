/*
 * Capitalises each space-separated word while a name is typed, and passes names through unchanged
 * when converting to and from text.
 */
using System;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;

namespace CxControls
{
    public class IoValidator_Name : IoValidator_Text
    {
        public IoValidator_Name()
            : base()
        {
            Help = "Příjmení, jméno a titul.";
        }

        /// <summary>
        /// The result goes back only through the ref text; the method always returns null. "ab CD"
        /// becomes "Ab Cd", and runs of spaces collapse to one. Each kept word gets a trailing
        /// space, and cutting to the input's length drops it when nothing was collapsed: "ab cd"
        /// becomes "Ab Cd", while "ab " keeps "Ab " for the next word.
        /// </summary>
        protected override object _ConvertTextOnTheFly(ref string text, object value = null)
        {
            if (text == null)
                return null;
            if (text == "")
                return null;
            String[] txt = text.Split(' ');
            string tx = "";
            for (int i = 0; i < txt.Length; i++)
            {
                if (txt[i] != "")
                    tx += txt[i].Substring(0, 1).ToUpper() + txt[i].Substring(1, txt[i].Length - 1).ToLower() + " ";
            }
            int l = text.Length;
            if (tx.Length < l)
                l = tx.Length;
            tx = tx.Substring(0, l);
            text = tx;
            return null;
        }

        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            return (string)value;
        }

        protected override object _ConvertToValue(string text, System.Globalization.CultureInfo ci = null)
        {
            return text;
        }
    }
}
