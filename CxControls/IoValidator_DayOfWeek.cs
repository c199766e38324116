/*
 * Offers the seven weekdays under Czech names. The base constructor first builds the list from
 * DayOfWeek names, this constructor replaces it, and IsEnumOnly turns text that fits no name into
 * an IoError.
 */
using System;
using System.Collections.Generic;

using CxLibrary;

namespace CxControls
{
    public class IoValidator_DayOfWeek : IoValidator_Enum<DayOfWeek>
    {
        public IoValidator_DayOfWeek()
        {
            Help = "Vyberte den v týdnu.";
            EnumList = new IoEnumList(new Dictionary<object, string>()
            {
                {DayOfWeek.Monday, "Pondělí"},
                {DayOfWeek.Tuesday, "Úterý"},
                {DayOfWeek.Wednesday, "Středa"},
                {DayOfWeek.Thursday, "Čtvrtek"},
                {DayOfWeek.Friday, "Pátek"},
                {DayOfWeek.Saturday, "Sobota"},
                {DayOfWeek.Sunday, "Neděle"}
            });
            IsEnumOnly = true;
        }
    }
}
