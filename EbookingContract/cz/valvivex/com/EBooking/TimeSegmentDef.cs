/*
 * Defines a repeating time segment of a calendar and maps it to and from a 13-column database row.
 * The object[] constructor reads columns in the order GetTableDescription names them.
 * CreateDbRecord writes them back in that same order, storing Guids, enums and times as strings
 * that the constructor parses again. CrearteChangeRec compares two definitions and lists the
 * differences as pipe-separated text, and the copy constructor clones one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(TimeSegmentDef))]
public class TimeSegmentDef
{
    /// <summary>
    /// Both other constructors chain here first, so these defaults hold only until those
    /// constructors overwrite them.
    /// </summary>
    public TimeSegmentDef()
    {
        Type = TimeSegmentType.Timed;
        Label = "";
        Note = "";
    }

    /// <summary>
    /// rec[6] must hold a boxed int and rec[12] a boxed bool, because direct casts are used. Enum
    /// columns must hold names or numbers that Enum.Parse accepts, e.g. "Monday" for DayType.
    /// </summary>
    public TimeSegmentDef(object[] rec) : this()
    {
        Id = Guid.Parse(rec[0].ToString());
        CalendarId = Guid.Parse(rec[1].ToString());
        StartDate = Convert.ToDateTime(rec[2]);
        DayType = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), rec[3].ToString());
        BeginTime = TimeSpan.Parse(rec[4].ToString());
        EndTime = TimeSpan.Parse(rec[5].ToString());
        UnitTime = (int)rec[6];
        Repetition = (RepeatPeriod)Enum.Parse(typeof(RepeatPeriod), rec[7].ToString());
        Type = (TimeSegmentType)Enum.Parse(typeof(TimeSegmentType), rec[8].ToString());
        Label = rec[9].ToString();
        Color = (TimeSegmentFace)Enum.Parse(typeof(TimeSegmentFace), rec[10].ToString());
        Note = rec[11].ToString();
        Canceled = (bool)rec[12];
    }

    public TimeSegmentDef(TimeSegmentDef seg) : this()
    {
        Id = seg.Id;
        CalendarId = seg.CalendarId;
        StartDate = seg.StartDate;
        DayType = seg.DayType;
        BeginTime = seg.BeginTime;
        EndTime = seg.EndTime;
        UnitTime = seg.UnitTime;
        Repetition = seg.Repetition;
        Type = seg.Type;
        Label = seg.Label;
        Color = seg.Color;
        Note = seg.Note;
        Canceled = seg.Canceled;
        // A new list is made so that adding or removing entries does not affect seg, but the
        // ActivityType items themselves are shared. A null list stays null.
        ActivityTypes = seg.ActivityTypes == null ? null : new List<ActivityType>(seg.ActivityTypes);
    }

    [DataMember]
    public List<ActivityType> ActivityTypes { get; set; }

    [DataMember]
    public TimeSpan BeginTime { get; set; }

    [DataMember]
    public Guid CalendarId { get; set; }

    [DataMember]
    public bool Canceled { get; set; }

    [DataMember]
    public TimeSegmentFace Color { get; set; }

    [DataMember]
    public DayOfWeek DayType { get; set; }

    [DataMember]
    public TimeSpan EndTime { get; set; }

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public string Label { get; set; }

    [DataMember]
    public string Note { get; set; }

    [DataMember]
    public RepeatPeriod Repetition { get; set; }

    [DataMember]
    public DateTime StartDate { get; set; }

    /// <summary>When the definition starts: its start date at its begin time.</summary>
    public DateTime TimeStarts => StartDate.Date + BeginTime;

    [DataMember]
    public TimeSegmentType Type { get; set; }

    [DataMember]
    public int UnitTime { get; set; }

    public static string[] GetTableDescription()
    {
        //id	calendar_id	start_date	day_type	begin_time	end_time	unit_time	repetition 
        //type	label	color	note	canceled
        return new[]
        {
            "id", "calendar_id", "start_date", "day_type", "begin_time", "end_time", "unit_time", "repetition", "type",
            "label", "color", "note", "canceled"
        };
    }

    /// <summary>
    /// Returns "Field=value|" for each scalar field that differs, using prev's value; for example,
    /// if only Label differs and prev's Label is "A", the result is "Label=A|". Identical
    /// definitions give an empty string, Id is not compared, and the order of ActivityTypes does
    /// not matter.
    /// </summary>
    public string CrearteChangeRec(TimeSegmentDef prev)
    {
        string def = "";

        if (CalendarId != prev.CalendarId)
        {
            def = def + "CalendarId=" + prev.CalendarId + "|";
        }

        if (DayType != prev.DayType)
        {
            def = def + "DayType=" + prev.DayType + "|";
        }

        // StartDate is compared including its time of day and is written using the current
        // culture's DateTime format.
        if (StartDate != prev.StartDate)
        {
            def = def + "StartDate=" + prev.StartDate + "|";
        }

        if (BeginTime != prev.BeginTime)
        {
            def = def + "BeginTime=" + prev.BeginTime + "|";
        }

        if (EndTime != prev.EndTime)
        {
            def = def + "EndTime=" + prev.EndTime + "|";
        }

        if (UnitTime != prev.UnitTime)
        {
            def = def + "UnitTime=" + prev.UnitTime + "|";
        }

        if (Repetition != prev.Repetition)
        {
            def = def + "Repetition=" + prev.Repetition + "|";
        }

        if (Type != prev.Type)
        {
            def = def + "Type=" + prev.Type + "|";
        }

        if (Label != prev.Label)
        {
            def = def + "Label=" + prev.Label + "|";
        }

        if (Color != prev.Color)
        {
            def = def + "Color=" + prev.Color + "|";
        }

        if (Note != prev.Note)
        {
            def = def + "Note=" + prev.Note + "|";
        }

        if (Canceled != prev.Canceled)
        {
            def = def + "Canceled=" + prev.Canceled + "|";
        }

        // Skipped when both lists are null or empty; otherwise a null list is treated as empty.
        if ((ActivityTypes != null && ActivityTypes.Count > 0) ||
            (prev.ActivityTypes != null && prev.ActivityTypes.Count > 0))
        {
            // ActivityTypes are matched by Label only. Each entry here whose label is absent from
            // prev is reported as "ActivityTypes+=label|", once per occurrence when labels repeat.
            foreach (ActivityType actType in ActivityTypes ?? new List<ActivityType>())
            {
                bool f = false;
                foreach (ActivityType pactType in prev.ActivityTypes ?? new List<ActivityType>())
                {
                    if (actType.Label == pactType.Label)
                    {
                        f = true;
                        break;
                    }
                }

                if (!f)
                {
                    def = def + "ActivityTypes+=" + actType.Label + "|";
                }
            }

            // Reverse pass: labels in prev that are missing here are reported as
            // "ActivityTypes-=label|".
            foreach (ActivityType actType in prev.ActivityTypes ?? new List<ActivityType>())
            {
                bool f = false;
                foreach (ActivityType pactType in ActivityTypes ?? new List<ActivityType>())
                {
                    if (pactType.Label == actType.Label)
                    {
                        f = true;
                        break;
                    }
                }

                if (!f)
                {
                    def = def + "ActivityTypes-=" + actType.Label + "|";
                }
            }
        }

        return def;
    }

    /// <summary>
    /// ActivityTypes are not part of the row, and a null Label or Note becomes an empty string.
    /// </summary>
    public object[] CreateDbRecord()
    {
        // The hh\:mm\:ss format writes only the hours (0–23), minutes and seconds, so a TimeSpan
        // of 26 hours is stored as 02:00:00. TimeSpan.Parse in the row constructor reads this
        // format back.
        return new object[]
        {
            Id.ToString(), CalendarId.ToString(), StartDate, DayType.ToString(), BeginTime.ToString("hh\\:mm\\:ss"),
            EndTime.ToString("hh\\:mm\\:ss"), UnitTime,
            Repetition.ToString(), Type.ToString(), Label == null ? "" : Label, Color.ToString(),
            Note == null ? "" : Note, Canceled
        };
    }
}
