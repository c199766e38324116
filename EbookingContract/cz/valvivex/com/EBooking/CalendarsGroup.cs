using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(CalendarsGroup))]
public class CalendarsGroup
{
    public CalendarsGroup()
    {
    }

    public CalendarsGroup(CalendarsGroup calendarsGroup) : this()
    {
        Id = calendarsGroup.Id;
        Name = calendarsGroup.Name;
        Descr = calendarsGroup.Descr;
        SelectedCalendars = calendarsGroup.SelectedCalendars;
    }

    public CalendarsGroup(Object[] rec) : this()
    {
        Id = Guid.Parse(rec[0].ToString());
        Name = rec[1].ToString();
        Descr = rec[2].ToString();
        SelectedCalendars = (Guid[])rec[3];
    }

    [DataMember]
    public string Descr { get; set; }

    [DataMember]
    public Guid Id { get; set; }

    [DataMember]
    public string Name { get; set; }

    [DataMember]
    public Guid[] SelectedCalendars { get; set; }

    public static Guid[] GetSelectedCalendarsFromJson(string json)
    {
        var jObject = JObject.Parse(json);
        var selcal = jObject.GetValue("SelectedCalendars");
        var rv = JsonConvert.DeserializeObject<Guid[]>(selcal.ToString());
        CheckGuidArrays(ref rv);
        return rv;
    }

    public static string[] GetTableDescription()
    {
        return new[] { "id", "name", "descr", "selcalendars" };
    }

    public static string SelectedCalendarsToJson(Guid[] guids)
    {
        // create an array with the Guid as its value
        // to begin with, create a JSON array containing the guid
        var guidArray = JArray.FromObject(guids);
        // create the JSON object to hold the array
        var outer = new JObject();
        outer["SelectedCalendars"] = guidArray;
        return outer.ToString(); // the whole point is to return JSON string
    }

    public string CrearteChangeRec(CalendarsGroup calendarsGroup)
    {
        string def = "";

        if (Name != calendarsGroup.Name)
        {
            def = def + "Name=" + calendarsGroup.Name + "|";
        }

        if (Descr != calendarsGroup.Descr)
        {
            def = def + "Descr=" + calendarsGroup.Descr + "|";
        }

        Guid[] up = SelectedCalendars;
        CheckGuidArrays(ref up);
        Guid[] down = calendarsGroup.SelectedCalendars;
        CheckGuidArrays(ref down);
        // SelectedCalendars nemusi byt v poradi, v jakem pri ulozeni presel do JSONu, proto porovnavat je treba uz JSONy, nikoli pole Guidu
        if (SelectedCalendarsToJson(up) != SelectedCalendarsToJson(down))
        {
            def = def + "SelectedCalendars=" + SelectedCalendarsToJson(down) + "|";
        }

        return def;
    }

    public object[] CreateDbRecord()
    {
        var o = new object[4];
        o[0] = Id.ToString();
        o[1] = Name;
        o[2] = Descr;
        Guid[] up = SelectedCalendars;
        CheckGuidArrays(ref up);
        o[3] = SelectedCalendarsToJson(up); // uklada se JSON na jeden radek db
        return o;
    }

    public override String ToString()
    {
        return String.Format("{0}|{1}", Id, Name);
    }

    private static void CheckGuidArrays(ref Guid[] up)
    {
        if (up == null)
        {
            up = new Guid[0];
        }
    }
}
