/*
 * Validator that keeps the base conversions except when turning a value into text: an
 * AppoimtmentFaceItem is shown by its Text property instead of the base result.
 */
using CxControls;
using cz.valvivex.com.EBooking;

namespace EBooking.WorkingHours
{
    /// <summary>
    /// for convert to string and reverse
    /// </summary>
    public class DummyAppFaceIOValidator : IoValidator
    {

        protected override object _ConvertTextOnTheFly(ref string text, object value = null) {
            return base._ConvertTextOnTheFly(ref text, value);
        }


        protected override string _ConvertToText(object value, System.Globalization.CultureInfo ci = null) {
            string retVal = base._ConvertToText(value, ci);

            // The base conversion still runs first for every value and is replaced only for
            // AppoimtmentFaceItem; parsing text back never produces one.
            if (value is AppoimtmentFaceItem) {
                retVal = (( AppoimtmentFaceItem)value).Text;
            }
            return retVal;

        }

        protected override object _ConvertToValue(string text, System.Globalization.CultureInfo ci = null) {
            return base._ConvertToValue(text, ci);
        }
    }
}
