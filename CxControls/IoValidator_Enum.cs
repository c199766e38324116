/*
 * Matches typed text against a list of value and text pairs by case-insensitive prefix. The
 * generic subclass builds that list from an enum's names when it is constructed, and derived
 * validators may replace it afterwards.
 */
using System;
using System.Collections.Generic;

using CxLibrary;

namespace CxControls
{
    public class IoValidator_Enum<T> : IoValidator_Enum
    {
        public IoValidator_Enum()
        {
            CreateValueEnum<T>();
        }

        protected override object _ConvertTextOnTheFly(ref string text, object value = null)
        {
            return base._ConvertTextOnTheFly(ref text);
        }
    }
    public class IoValidator_Enum : IoValidator<Enum>
    {
        /// <summary>
        /// Type is set even when T is not an enum, but EnumList is then left unchanged.
        /// </summary>
        public void CreateValueEnum<T>()
        {
            Type = typeof(T);
            if (!Type.IsEnum) return;
            var tmp = new IoEnumList();
            foreach (var item in Enum.GetValues(Type))
            {
                string Text = Enum.GetName(Type, item);
                object Value = item;
                tmp.Add(new IoEnumItem(Value, Text));
            }
            EnumList = tmp;
        }
        /// <summary>
        /// A prefix that fits exactly one item completes text to that item's text and returns its
        /// value; with the weekday list, "st" gives Středa. Several matches, such as "p" for
        /// Pondělí and Pátek, restore the typed text and return null. No match also returns null,
        /// unless IsEnumOnly asks for an IoError.
        /// </summary>
        protected override object _ConvertTextOnTheFly(ref string text, object value = null)
        {
            if (text == null) return null;
            var Text = text;
            text = text.ToUpper();

            string t2;
            var tipList = new List<IoEnumItem>();
            foreach (var tip in EnumList)
            {
                t2 = tip.Text;
                if (t2.Length >= text.Length)
                    if (t2.Substring(0, text.Length).ToUpper() == text.ToUpper())
                        tipList.Add(tip);
            }
            int cnt = tipList.Count;
            if (cnt == 1)
            {
                var tip = tipList[0];
                text = tip.Text;
                return tip.Value;
            }
            else
            {
                text = Text;
                if (cnt == 0 && IsEnumOnly)
                    return new IoError("Zadaná položka není v seznamu.");
                else
                    return null;
            }
        }
    }
}
