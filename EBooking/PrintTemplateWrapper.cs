/*
 * Reads one print template's settings out of its XML text, which is parsed into an XDocument once,
 * at construction. Each option is a child of a printoptions element under the root. HasPrintOption
 * confirms that path before GetPrintOption reads its text, so an absent option yields null, 0 or
 * an empty string instead of throwing. ID, label, favourite flags and plan type pass straight
 * through from the wrapped template object. PrintTemplateModel turns the nullable results into
 * defaults and writes the same element names back in GetPrintOptions.
 */
using System;
using System.Xml.Linq;

namespace EBooking
{
    public class PrintTemplateWrapper
    {
        private cz.valvivex.com.EBooking.PrintTemplate template;
        private XDocument templateXDoc;

        public PrintTemplateWrapper(cz.valvivex.com.EBooking.PrintTemplate template)
        {
            this.template = template;
            // Every getter reads this cached document; null or malformed text makes
            // XDocument.Parse throw, and then no wrapper is created.
            this.templateXDoc = XDocument.Parse(template.Template);
        }

        public bool? AppointmentLabelForceDegreeToSuffix
        {
            get
            {
                bool? value = null;
                bool p;
                // Null unless the element exists and its text parses as a bool. bool.TryParse
                // ignores case and surrounding whitespace, so True and false both work, while 1 or
                // yes give null. The other bool? options below follow the same pattern.
                if (this.HasPrintOption("appointmentlabelforcedegreetosuffix") && bool.TryParse(this.GetPrintOption("appointmentlabelforcedegreetosuffix"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public bool? BirthDayInsteadBirthNumber
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("birthDayInsteadBirthNumber") && bool.TryParse(this.GetPrintOption("birthDayInsteadBirthNumber"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public bool? ExtractPatPersonalDataFromNote
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("extractPatPersonalDataFromNote") && bool.TryParse(this.GetPrintOption("extractPatPersonalDataFromNote"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public Guid ID
        {
            get
            {
                return this.template.ID;
            }
        }

        public bool IsFavouriteGlobally
        {
            get
            {
                return this.template.IsFavouriteGlobally;
            }
        }

        public bool IsFavouriteOnComputer
        {
            get
            {
                return this.template.IsFavouriteOnComputer;
            }
        }

        public string Label
        {
            get
            {
                return this.template.Label;
            }
        }

        /// <summary>
        /// Unlike the bool options, this returns 0 rather than null when the element is missing,
        /// empty or not an integer, because a failed TryParse also sets result to 0. For example,
        /// 10 gives 10 and abc gives 0.
        /// </summary>
        public int MaxRowHeight
        {
            get
            {
                int result = 0;
                if (this.HasPrintOption("maxrowheight"))
                {
                    string text = this.GetPrintOption("maxrowheight");
                    if (!string.IsNullOrEmpty(text))
                    {
                        int.TryParse(text, out result);
                    }
                }
                return result;
            }
        }

        public bool? PageBreakAfterGroup
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("pagebreakaftergroup") && bool.TryParse(this.GetPrintOption("pagebreakaftergroup"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public bool? PageNumbersDisabled
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("pagenumbersdisabled") && bool.TryParse(this.GetPrintOption("pagenumbersdisabled"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public bool? PrintColumnHeader
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("printcolumnheader") && bool.TryParse(this.GetPrintOption("printcolumnheader"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public bool? PrintDayForAllCalendars
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("printdayforallcalendars") && bool.TryParse(this.GetPrintOption("printdayforallcalendars"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        /// <summary>
        /// Null when the option is missing or not an integer; PrintTemplateModel then uses 13.
        /// </summary>
        public int? PrintFontSize
        {
            get
            {
                int? value = null;
                int p;
                if (this.HasPrintOption("printfontsize") && int.TryParse(this.GetPrintOption("printfontsize"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        /// <summary>
        /// Empty string, never null, when the option is absent.
        /// </summary>
        public string PrintHeader
        {
            get
            {
                string result = string.Empty;
                if (this.HasPrintOption("printheader"))
                {
                    result = this.GetPrintOption("printheader");
                }
                return result;
            }
        }

        /// <summary>
        /// Null if the root has no printlayout element. The result is the element inside the cached
        /// document itself, not a copy.
        /// </summary>
        public XElement PrintLayout
        {
            get
            {
                return this.templateXDoc.Root.Element("printlayout");
            }
        }

        public bool? PrintWorkingHoursWithNoApp
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("printworkinghourswithnoapp") && bool.TryParse(this.GetPrintOption("printworkinghourswithnoapp"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        public cz.valvivex.com.EBooking.PrintTemplate Template { get { return this.template; } }

        public cz.valvivex.com.EBooking.PrintPlanModeEnum Type
        {
            get
            {
                return this.template.Type;
            }
        }

        public bool? WithoutNotesOfESPatients
        {
            get
            {
                bool? value = null;
                bool p;
                if (this.HasPrintOption("withoutnotesofespatients") && bool.TryParse(this.GetPrintOption("withoutnotesofespatients"), out p))
                {
                    value = p;
                }
                return value;
            }
        }

        /// <summary>
        /// Has no checks of its own. Callers confirm the path with HasPrintOption first; otherwise
        /// a missing printoptions or option element raises a NullReferenceException.
        /// </summary>
        private string GetPrintOption(string option)
        {
            return this.templateXDoc.Root.Element("printoptions").Element(option).Value;
        }

        /// <summary>
        /// Walks from printoptions to the named child and stops at the first missing step. Root
        /// needs no check, because XDocument.Parse rejects text without a root element.
        /// </summary>
        private bool HasPrintOption(string option)
        {
            bool result = false;
            if (this.template.Template != null && this.templateXDoc.Root.Element("printoptions") != null && this.templateXDoc.Root.Element("printoptions").Element(option) != null && this.templateXDoc.Root.Element("printoptions").Element(option).Value != null)
            {
                result = true;
            }
            return result;
        }
    }
}
