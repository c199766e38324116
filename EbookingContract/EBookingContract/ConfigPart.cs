/*
 * Carries one configuration entry through data-contract serialization: a location string, an
 * optional sub-element, parameter and property names, and an untyped Value, plus a ToString that
 * flattens the entry into one line of text. The ELEMENT_LOCATION constants are preset strings for
 * ElementLocation. Because Value is typed object, the known-type attributes list the runtime
 * types, such as arrays and XmlElement, that the serializer is told it may meet there.
 */
#pragma warning disable 1591

namespace EbookingContract
{
    using System;
    using System.Runtime.Serialization;
    using System.ServiceModel;
    using System.Text;
    using System.Xml;
    using System.Collections;

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    [ServiceKnownType(typeof(Guid[]))]
    [ServiceKnownType(typeof(string[]))]
    [ServiceKnownType(typeof(int[]))]
    [ServiceKnownType(typeof(XmlElement[]))]
    [KnownType(typeof(XmlElement))]
    public class ConfigPart
    {
        /// <summary>
        /// Each location constant pairs a top-level area, global or user, with an optional sub-part
        /// joined by underscores.
        /// </summary>
        public const string ELEMENT_LOCATION_global = "global";

        public const string ELEMENT_LOCATION_global_Element = "global_Element";

        public const string ELEMENT_LOCATION_global_SubElement_ElementWithStringArray =
            "global_SubElement_ElementWithStringArray";

        public const string ELEMENT_LOCATION_global_Template = "global_Template";

        public const string ELEMENT_LOCATION_global_SubElement_ElementWithGuidArray =
            "global_SubElement_ElementWithGuidList";

        public const string ELEMENT_LOCATION_user = "user";

        public const string ELEMENT_LOCATION_user_Machine = "user_Machine";

        public const string ELEMENT_LOCATION_user_SomeElementWithNoParameter_GuidLIst =
            "user_SomeElementWithNoParameter_GuidLIst";

        public const string ELEMENT_LOCATION_user_SomeElementWithNoParameter_StringList =
            "user_SomeElementWithNoParameter_StringList";

        [DataMember]
        public string ElementLocation { get; set; }

        [DataMember]
        public string ParameterName { get; set; }

        [DataMember]
        public string PropertyName { get; set; }

        [DataMember]
        public string SubElement { get; set; }

        /// <summary>
        /// May hold a scalar, a string, an XmlElement or a collection; ToString below treats each
        /// of these shapes differently.
        /// </summary>
        [DataMember]
        public object Value { get; set; }

        public override string ToString()
        {
            string valString = string.Empty;
            // A null Value prints as NULL and skips every branch below, since each one checks for
            // non-null.
            if (this.Value == null)
            {
                valString = "NULL";
            }

            // String and XmlElement are excluded because both implement IEnumerable: without these
            // checks a string would print char by char and an element would walk its child nodes.
            // Example: int[] {1, 2, 3} becomes 1|2|3.
            if (this.Value != null && this.Value is IEnumerable && !(this.Value is string) && !(this.Value is XmlElement))
            {
                StringBuilder stringBuilder = new StringBuilder();

                // first suppresses the separator before the opening item, so an empty collection
                // gives an empty string.
                bool first = true;
                foreach (var item in (IEnumerable)this.Value)
                {
                    if (!first)
                    {
                        stringBuilder.Append("|");
                    }

                    // Items that are XmlElements print as their full markup; others go through
                    // Convert.ToString, which turns a null item into an empty string.
                    if (item is XmlElement)
                    {
                        stringBuilder.Append(((XmlElement)item).OuterXml);
                    }
                    else
                    {
                        stringBuilder.Append(Convert.ToString(item));
                    }

                    first = false;
                }
                valString = stringBuilder.ToString();
            }
            else if (this.Value != null && this.Value is XmlElement)
            {
                valString = ((XmlElement)this.Value).OuterXml;
            }
            else if (this.Value != null)
            {
                valString = this.Value.ToString();
            }

            // Null names format as empty text between their labels.
            return string.Format("CONFIGPART:Element:{0}|SubElement:{1}|ParameterName:{2}|PropertyName:{3}|Value:{4}",
                this.ElementLocation, this.SubElement, this.ParameterName, this.PropertyName, valString);
        }
    }
}
