/*
 * Holds the fields of one virtual SMS as strings and writes them as attributes onto a
 * caller-supplied XML element. A second class wraps an XML element that holds a list of such
 * messages.
 */
using System.Runtime.Serialization;
using System.Xml;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(VirtualSms))]
public class VirtualSms
{
    public string DataTime { get; set; }

    public string ForenamePac { get; set; }

    public string IdPac { get; set; }

    public string IdUser { get; set; }

    public string InsurancePac { get; set; }

    public string MobileTerm { get; set; }

    public string NameUser { get; set; }

    public string SmsId { get; set; }

    public string SourceId { get; set; }

    public string SurnamePac { get; set; }

    public string Text { get; set; }

    public string ValidFrom { get; set; }

    public string ValidTo { get; set; }

    /// <summary>
    /// Writes one attribute per property, named exactly after it via nameof, in this order. Null
    /// properties are skipped, so an attribute already present under that name is left unchanged
    /// rather than cleared.
    /// </summary>
    public void ToXmlElement(XmlElement dataItemEl)
    {
        SetAttribute(dataItemEl, nameof(IdPac), IdPac);
        SetAttribute(dataItemEl, nameof(IdUser), IdUser);
        SetAttribute(dataItemEl, nameof(NameUser), NameUser);
        SetAttribute(dataItemEl, nameof(InsurancePac), InsurancePac);
        SetAttribute(dataItemEl, nameof(ForenamePac), ForenamePac);
        SetAttribute(dataItemEl, nameof(SurnamePac), SurnamePac);
        SetAttribute(dataItemEl, nameof(MobileTerm), MobileTerm);
        SetAttribute(dataItemEl, nameof(Text), Text);
        SetAttribute(dataItemEl, nameof(DataTime), DataTime);
        SetAttribute(dataItemEl, nameof(SmsId), SmsId);
        SetAttribute(dataItemEl, nameof(SourceId), SourceId);
        SetAttribute(dataItemEl, nameof(ValidFrom), ValidFrom);
        SetAttribute(dataItemEl, nameof(ValidTo), ValidTo);
    }

    private static void SetAttribute(XmlElement dataItemEl, string attributeName, string attributeValue)
    {
        // An empty string still produces an attribute with an empty value; only null is left out.
        if (attributeValue != null)
        {
            dataItemEl.SetAttribute(attributeName, attributeValue);
        }
    }
}

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(VirtualSmsListDocument))]
public class VirtualSmsListDocument
{
    [DataMember]
    public XmlElement VirtualSmsList { get; set; }

    /// <summary>
    /// Returns only the type name and a colon, "VirtualSmsListDocument:", without any of the XML
    /// content.
    /// </summary>
    public override string ToString()
    {
        return $"{typeof(VirtualSmsListDocument).Name}:";
    }
}
