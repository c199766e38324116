/*
 * Single-line text: string values are shown as they are and anything else as ???. Text converts to
 * a value as itself through the base hook.
 */
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;

namespace CxControls
{
    public class IoValidator_Text : IoValidator<string>
    {
        public IoValidator_Text()
            : base()
        {
            Help = "Jednořádkový text.";
        }

        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null)
        {
            if (value is string)
                return (string)value;
            else
                return "???";
        }
    }
}
