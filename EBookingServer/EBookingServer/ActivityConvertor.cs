/*
 * Turns the XML of one default activity into a new, enabled GlobalActivityDef with fresh IDs,
 * filling defaults for missing elements. parseFace turns colour names into AppointmentFace values.
 */
using System;
using System.Xml.Linq;
using cz.valvivex.com.EBooking;

namespace EBookingServer
{
    /// <summary>
    /// Reads an activity of the default activities document (WorkingHours/default_activities.xml: per speciality the activities with
    /// the elements label, duration, color and optionally note, isevent, colorevent, eservices).
    /// </summary>
    public static class ActivityConvertor
    {
        public static GlobalActivityDef ConvertStringToActivityDef(string activityXml)
        {
            // XElement.Parse throws on text that is not well-formed XML, so a bad entry fails the
            // whole conversion.
            var el = XElement.Parse(activityXml);
            // Every call creates a new Guid, so parsing the same XML twice yields two distinct
            // activities. Missing label or note become empty strings, a missing duration becomes 0
            // and a missing isevent becomes false. A duration that is not an integer makes the
            // int? cast throw.
            var activity = new GlobalActivityDef
            {
                ID = Guid.NewGuid(),
                Label = (string)el.Element("label") ?? string.Empty,
                RecommendedDuration = (int?)el.Element("duration") ?? 0,
                Note = (string)el.Element("note") ?? string.Empty,
                State = ActivityState.ENABLED,
                Color = parseFace((string)el.Element("color")),
                IsNoPatEvent = (bool?)el.Element("isevent") ?? false,
            };
            // Without a colorevent element the event colour copies the ordinary colour.
            activity.ColorEvent = el.Element("colorevent") != null ? parseFace((string)el.Element("colorevent")) : activity.Color;

            var es = el.Element("eservices");
            if (es != null)
            {
                // An empty or whitespace eservices element takes the activity's label. A missing
                // enabled attribute counts as enabled.
                activity.EsActivity = new EsActivityDef
                {
                    ID = Guid.NewGuid(),
                    Label = string.IsNullOrWhiteSpace(es.Value) ? activity.Label : es.Value.Trim(),
                    IsEnabled = (bool?)es.Attribute("enabled") ?? true,
                };
            }
            return activity;
        }

        private static AppointmentFace parseFace(string value)
        {
            // A missing or blank value gives the enum's default. Names match case-insensitively
            // after trimming, for example " Red " would parse as Red if that member exists. An
            // unknown name makes Enum.Parse throw ArgumentException.
            return string.IsNullOrWhiteSpace(value) ? default(AppointmentFace) : (AppointmentFace)Enum.Parse(typeof(AppointmentFace), value.Trim(), true);
        }
    }
}
