/*
 * Exposes settings from an XML element as properties, each found by a relative XPath path under
 * the element given to the constructor. A null element, a missing node or an empty node all give
 * an empty string. AisDbId turns the text into a Guid and gives Guid.Empty when it does not parse.
 * Nothing is cached, so each get runs its query again.
 */
namespace EBooking64
{
    using System;
    using System.Xml;

    public class InitWrapper
    {
        /// <summary>
        /// May be null; every getter guards it with ?. before querying.
        /// </summary>
        XmlElement documentElement;

        public InitWrapper(XmlElement documentElement)
        {
            this.documentElement = documentElement;
        }

        public string AisType
        {
            get
            {
                /*
                 * Z <site>/IdentInit.inc
                 */
                return documentElement?.SelectSingleNode("aisDb/aisType")?.InnerText ?? "";
            }
        }

        public string AisUrl
        {
            get
            {
                /*
                 * Z <site>/IdentInit.inc
                 */
                return documentElement?.SelectSingleNode("aisDb/aisUrl")?.InnerText ?? "";
            }
        }

        public string ServerName
        {
            get
            {
                /*
                 * Z <site>/IdentInit.inc
                 */
                return documentElement?.SelectSingleNode("ServerName")?.InnerText ?? "";
            }
        }
        public string ServerPort
        {
            get
            {
                /*
                 * Z <site>/IdentInit.inc
                 */
                return documentElement?.SelectSingleNode("ServerPort")?.InnerText ?? "";
            }
        }

        public Guid AisDbId
        {
            // XPath node names match case-sensitively, so the element must be spelled AisDbid
            // exactly, or the result is Guid.Empty.
            get
            {
                /*
                 * Z <site>/IdentInit.inc
                 */

                if (!Guid.TryParse(documentElement?.SelectSingleNode("AisDbid")?.InnerText ?? "", out Guid id))
                {
                    id = Guid.Empty;
                }
                return id;
            }
        }
    }
}
