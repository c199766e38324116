/*
 * Helpers and data types that build printed output from appointment data. PrintToolbox adds
 * sibling elements with Czech-style date and duration text to an XML print document, writes the
 * finished XAML stream to disk in developer mode, and puts a Czech weekday name in front of a
 * date. ColumnData describes a print column, which may be a group with nested sub-columns, and
 * ColumnsHelper maps fixed column GUIDs to PrintDataModel values and binding property names and
 * converts values to and from invariant strings. GroupedPrintDataModel forms a tree of groups:
 * GroupData splits rows level by level using ColumnsHelper, each node takes its key text from its
 * parent's column setup, and Serialize or ToString walk the tree recursively.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.ComponentModel;
using System.Xml;
using System.Configuration;
using System.Diagnostics;
using System.IO;

namespace EBooking
{
    public class PrintToolbox
    {
        /// <summary>
        /// Trace switch named after the class in lower case. Its default value 1 leaves it enabled
        /// unless configuration sets it otherwise, and it controls only the trace line in
        /// DumpPrintDocument.
        /// </summary>
        private static BooleanSwitch ssIntf = new BooleanSwitch(
            typeof(PrintToolbox).Name.ToLowerInvariant(),
            "Protokoluje rozhranni " + typeof(PrintToolbox).ToString(),
            "1");

        public static void ConvertDateTimeElement(XmlElement BtE)
        {
            //jen datum
            DateTime dt = DateTime.Parse(BtE.InnerText);
            // No zero padding here: day 5 of month 3 becomes 5.3.<year>. GetDateString, by
            // contrast, pads both to two digits.
            string sdt = string.Format("{0}.{1}.{2}", dt.Day, dt.Month, dt.Year);            

            //prida element text obsahujici cz hodnotu
            XmlNode rtsl = BtE.ParentNode.AppendChild(BtE.OwnerDocument.CreateElement(BtE.Name + "Text", "http://cz.vendor.example/"));
            // The added element goes in as the last child of the source's parent, not directly
            // after the source, and is named after the source plus Text; the source element itself
            // stays unchanged.
            rtsl.InnerText = sdt;
        }

        public static void ConvertTimeSpanElement(XmlElement BtE)
        {
            // Expects an XML duration such as PT1H5M and strips its first two characters; text
            // shorter than two characters throws ArgumentOutOfRangeException.
            string sts = BtE.InnerText.Substring(2, BtE.InnerText.Length - 2);
            string sh = "0";
            // Hours default to 0 when there is no H part: 1H5M yields 1 and 45M yields 0.
            if (sts.Contains("H")) {sh = sts.Split(new char[] { 'H' })[0];}
            string sm = "";
            if (sts.Contains("M"))
            {
                string[] tmp = sts.Split(new char[] { 'H' });
                // When there is an H, the minutes follow it: splitting 1H5M on H gives 1 and 5M,
                // so the second piece is used and 5 is kept. 45M has no H, gives one piece and
                // yields 45. Anything after M, such as seconds, is ignored.
                if (tmp.Count() == 1) { sm = tmp[0].Split(new char[] { 'M' })[0]; }
                else { sm = tmp[1].Split(new char[] { 'M' })[0]; }
            }
            
            
            // Minutes are padded to two digits and an empty minute part becomes 00, so PT1H5M
            // gives 1:05, PT45M gives 0:45 and PT2H gives 2:00.
            sts = sh + ":" + sm.PadLeft(2, '0');

            //prida element text obsahujici cz hodnotu
            XmlNode rtsl = BtE.ParentNode.AppendChild(BtE.OwnerDocument.CreateElement(BtE.Name + "Text", "http://cz.vendor.example/"));
            rtsl.InnerText = sts;
        }

        public static void DumpPrintDocument(MemoryStream outputXamlStream)
        {
            //dump
            if (!string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings["DeveloperMode"]))
            {
                // Reached only when the DeveloperMode app setting holds some non-blank value;
                // otherwise the method does nothing.
                string tmp;
                string appPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                string tmpPath = Path.Combine(appPath, "Temporary");
                // A Temporary folder next to the executable is used when it already exists. It is
                // never created here, and the system temp folder is the fallback.
                if (Directory.Exists(tmpPath)) tmp = tmpPath;
                else tmp = Path.GetTempPath();

                // The file name carries the time to the second, so two dumps within the same
                // second overwrite each other.
                string fn = string.Format("ebooking-print-{0}.xaml", DateTime.Now.ToString("yyyyMMddHHmmss"));
                string dump = Path.Combine(tmp, fn);
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|DumpPrintDocument|{1}|{2}", ssIntf.DisplayName, DateTime.Now.ToString("o"), dump));
                // ToArray copies the whole stream content whatever the stream's current position
                // is, and the stream is left open for the caller.
                File.WriteAllBytes(dump, outputXamlStream.ToArray());
            }
        }

        public static string GetDateString(DateTime date)
        {
            // dd.MM.yyyy pads day and month to two digits; the matching Czech weekday name and a
            // space are then put in front.
            string dateString = date.ToString("dd.MM.yyyy");
            switch (date.DayOfWeek)
            {
                case DayOfWeek.Friday: dateString = "Pátek " + dateString; break;
                case DayOfWeek.Monday: dateString = "Pondělí " + dateString; break;
                case DayOfWeek.Saturday: dateString = "Sobota " + dateString; break;
                case DayOfWeek.Sunday: dateString = "Neděle " + dateString; break;
                case DayOfWeek.Thursday: dateString = "Čtvrtek " + dateString; break;
                case DayOfWeek.Tuesday: dateString = "Úterý " + dateString; break;
                case DayOfWeek.Wednesday: dateString = "Středa " + dateString; break;
            }
            // Every DayOfWeek value has a case, so the result always starts with a weekday name.
            return dateString;
        }
    }

    #region ColumnData
    /// <summary>
    /// Describes one print column or a column group; sub-columns nest recursively through
    /// SubColumnsData.
    /// </summary>
    public class ColumnData
    {
        public ColumnData(Guid id,
            string label,
            string contentstringformat,
            Guid columnGroupID,
            Guid showColumnid,
            ColumnData[] subColumnData)
        {
            this.ID = id;
            this.Label = label;
            this.ContentStringFormat = contentstringformat;
            this.ColumnGroupID = columnGroupID;
            this.ShowColumnID = showColumnid;
            this.SubColumnsData = subColumnData;
        }

        public Guid ColumnGroupID { get; set; }
        public string ContentStringFormat { get; set; }
        public Guid ID { get; set; }
        /// <summary>
        /// True exactly when ColumnGroupID equals Guid.Empty.
        /// </summary>
        public bool IsColumnGroup { get { return this.ColumnGroupID == Guid.Empty; } }
        public string Label { get; set; }
        public Guid ShowColumnID { get; set; }
        public ColumnData[] SubColumnsData { get; set; }

        public ColumnData Clone()
        {
            // Deep copy: each sub-column is cloned recursively, so changes to the copy's tree do
            // not reach the original. A null SubColumnsData becomes an empty array in the clone.
            List<ColumnData> sub = new List<ColumnData>();
            if (this.SubColumnsData != null)
            {
                foreach (var sc in this.SubColumnsData) sub.Add(sc.Clone());
            }
            return new ColumnData(this.ID, this.Label, this.ContentStringFormat, this.ColumnGroupID, this.ShowColumnID, sub.ToArray());
        }
    }
    #endregion

    #region ColumnsHelper
    public class ColumnsHelper
    {
        public static string ConvertObjectToString(object obj)
        {
            string objString = string.Empty;
            // IConvertible values such as strings, numbers, booleans and DateTime are converted
            // with the invariant culture, so 1.5 always becomes 1.5 and never 1,5. TimeSpan is not
            // IConvertible and gets the constant c format, so 1 hour 5 minutes give 01:05:00. Null
            // and any other type give an empty string.
            if (obj is IConvertible) objString = (string)Convert.ChangeType(obj, typeof(string), System.Globalization.CultureInfo.InvariantCulture);
            else if (obj != null && obj.GetType() == typeof(TimeSpan)) objString = ((TimeSpan)obj).ToString("c", System.Globalization.CultureInfo.InvariantCulture);
            return objString;
        }

        public static object ConvertStringToObject(string objstring, Type type)
        {            
            object obj = null;
            // Inverse of ConvertObjectToString with the same invariant culture and c format, so a
            // value written there reads back here. A type outside both branches returns null, and
            // malformed text throws.
            if (typeof(IConvertible).IsAssignableFrom(type))
            {
                obj = Convert.ChangeType(objstring, type, System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (type == typeof(TimeSpan))
            {
                obj = TimeSpan.ParseExact(objstring, "c", System.Globalization.CultureInfo.InvariantCulture);
            }
            return obj;
        }

        /// <summary>
        /// Returns the value of a specific column
		/// Mapping column <=> model value:
        /// if more a column is bound to one value the first match in mapping is used
        /// </summary>
		/// <param name="model">model from witch we want the value</param>
        /// <param name="columnID">ID of a column that we want the value for</param>
        /// <returns></returns>
        public static object GetAppointmentDataValueByID(PrintDataModel model, Guid columnID)
        {
            object value = null;
            // Guid.ToString gives the lower-case hyphenated form, which is why the case labels are
            // written that way; a label in upper case would never match.
            switch (columnID.ToString())
            {
                case "326cd33d-5b10-402b-88bb-c1001b1f1e56": value = model.StatusWeb; break;
				case "8e202c7e-576b-4940-8a03-e868a3904419": value = model.Presence; break;
				case "c2d3e4f5-a6b7-4c8d-9e0f-1a2b3c4d5e6f": value = model.ParticipationConfirmed; break;
			
				case "beceeba4-db26-434c-baa3-d27b34f315b1": value = model.CalendarNameShort; break;
                case "927a99f9-08a6-44ab-9727-8814cc3bd5e3": value = model.CalendarName; break;

                case "6d389b7f-9088-4520-b404-4dd747aeab8f": value = model.StartDate; break;
                case "bbb3667a-8074-4e56-b36f-93d4dfb702c3": value = model.EndTime; break;

                case "a773ce1e-212e-408e-9561-2fc7ad18fde2": value = model.Patient; break;

                case "42f64d6e-e683-4e26-93be-7be9b46e118f": value = model.BeginTime; break;
                case "fad5f998-542b-4971-96cb-ef714f39b627": value = model.RC; break;
                case "2895ac47-d0fc-4221-93c2-03a9478442a4": value = model.Activity; break;
                case "38f42b08-1f04-457d-b7a7-0faaf164035d": value = model.AppColor; break;
                case "a2788186-346b-407d-9d21-d48908ba1629": value = model.Duration; break;
                case "5d412de5-54e1-4fad-a28a-10eaebd55076": value = model.PhoneNumber; break;
                case "6a73c429-59af-4273-8f4c-e0f2f12f7b2b": value = model.MobileNumber; break;
                case "afe5cf9c-116f-4864-97f9-daee6bf0eab2": value = model.CablePhoneNumber; break;
                case "2bd40f8f-34a4-4386-87da-425cf7801761": value = model.Email; break;
                case "d86352c0-69ab-41c6-a39e-a4a2868db93b": value = model.Note; break;
                case "71c61c73-8c25-4f2b-bf56-defa32a29565": value = model.PatientNote; break;
                case "cf06f87c-c9c1-4a27-8510-b55ed92c6f54": value = model.Doctor; break;
                case "e013a901-edda-4eff-8211-1a1eeffd74b9": value = model.ZP; break;

                // These three IDs appear here but not in GetBindingPropertyNameByColumnID, so
                // asking that method for them throws.
                case "4dda5694-eb34-414a-9eec-1bb3da39980f": value = model.CalendarID; break;
                case "e48d68bc-6166-4ce3-b561-9a7536afc3f0": value = model.AppointmentID; break;
                case "3a3c0145-b451-47c2-9062-48fb4ac3cdaf": value = model.PatientID; break;
                // A column ID that is not listed raises NotImplementedException instead of
                // returning null, so a new column must be added to this table and, if it is bound,
                // to GetBindingPropertyNameByColumnID as well.
                default: throw new NotImplementedException(string.Format("Nezname ID sloupce: {0}", columnID));
            }
            return value;
        }

        public static string GetBindingPropertyNameByColumnID(Guid columnID)
        {
            // Returns the PrintDataModel property name for a column, for use as a binding path;
            // this table mirrors GetAppointmentDataValueByID and must be kept in step with it.
            string propertyName = string.Empty;

            switch (columnID.ToString())
            {
                case "326cd33d-5b10-402b-88bb-c1001b1f1e56": propertyName = "StatusWeb"; break;
                case "8e202c7e-576b-4940-8a03-e868a3904419": propertyName = "Presence"; break;
                case "c2d3e4f5-a6b7-4c8d-9e0f-1a2b3c4d5e6f": propertyName = "ParticipationConfirmed"; break;

                case "beceeba4-db26-434c-baa3-d27b34f315b1": propertyName = "CalendarNameShort"; break;
                case "927a99f9-08a6-44ab-9727-8814cc3bd5e3": propertyName = "CalendarName"; break;

                case "6d389b7f-9088-4520-b404-4dd747aeab8f": propertyName = "StartDate"; break;
                case "bbb3667a-8074-4e56-b36f-93d4dfb702c3": propertyName = "EndTime"; break;

                case "a773ce1e-212e-408e-9561-2fc7ad18fde2": propertyName = "Patient"; break;

                case "42f64d6e-e683-4e26-93be-7be9b46e118f": propertyName = "BeginTime"; break;
                case "fad5f998-542b-4971-96cb-ef714f39b627": propertyName = "RC"; break;
                case "2895ac47-d0fc-4221-93c2-03a9478442a4": propertyName = "Activity"; break;
                case "38f42b08-1f04-457d-b7a7-0faaf164035d": propertyName = "AppColor"; break;
                case "a2788186-346b-407d-9d21-d48908ba1629": propertyName = "Duration"; break;
                case "5d412de5-54e1-4fad-a28a-10eaebd55076": propertyName = "PhoneNumber"; break;
                case "6a73c429-59af-4273-8f4c-e0f2f12f7b2b": propertyName = "MobileNumber"; break;
                case "afe5cf9c-116f-4864-97f9-daee6bf0eab2": propertyName = "CablePhoneNumber"; break;
                case "2bd40f8f-34a4-4386-87da-425cf7801761": propertyName = "Email"; break;
                case "d86352c0-69ab-41c6-a39e-a4a2868db93b": propertyName = "Note"; break;
                case "71c61c73-8c25-4f2b-bf56-defa32a29565": propertyName = "PatientNote"; break;
                case "cf06f87c-c9c1-4a27-8510-b55ed92c6f54": propertyName = "Doctor"; break;
                case "e013a901-edda-4eff-8211-1a1eeffd74b9": propertyName = "ZP"; break;
                default: throw new NotImplementedException(string.Format("Nezname ID sloupce: {0}", columnID));
            }

            return propertyName;
        }        
    }
    #endregion

    #region GroupedPrintDataModel
    /// <summary>
    /// Node of the grouping tree. Value holds PrintDataModel rows at the deepest grouped level and
    /// child nodes above it.
    /// </summary>
    public class GroupedPrintDataModel : IPrintSerializable
    {
        private IGroupedPrintDataModelParent parent;
        #region ctor
        /// <summary>
        /// Leaves parent unset; only the other constructor calls GetKeyObject, which reads the
        /// parent.
        /// </summary>
        public GroupedPrintDataModel()
        {
            this.GroupLevel = 0;
        }

        public GroupedPrintDataModel(IGroupedPrintDataModelParent parent, object key, int groupLevel, Guid columnid, object[] value)
        {
            this.parent = parent;
            this.Key = key;

            this.ColumnID = columnid;
            this.GroupLevel = groupLevel;
            this.Value = value;
            // Runs last because GetKeyObject reads parent, GroupLevel and Key, which must already
            // be assigned.
            this.KeyObject = GetKeyObject();
        }
        #endregion

        public Guid ColumnID { get; set; }

        public int GroupLevel { get; set; }

        public object Key { get; set; }

        [Bindable(true)]
        public object KeyObject { get; set; }

        public string KeyString
        {
            get
            {
                string ks = string.Empty;
                // GetGroupColumns is indexed by GroupLevel, so the parent must supply a group
                // column for every level in use. For a column group, KeyObject already holds the
                // display text; otherwise the raw Key is formatted with the column's
                // ContentStringFormat, or with {0} when that is empty.
                if (parent.GetGroupColumns()[this.GroupLevel].IsColumnGroup) ks = KeyObject as string;
                else
                {
                    var cd = parent.GetColumnDataByID(this.ColumnID);
                    ks = string.Format(string.IsNullOrEmpty(cd.ContentStringFormat) ? "{0}" : cd.ContentStringFormat, Key);
                }
                return ks;
            }
        }

        [Bindable(true)]
        public object[] Value { get; set; }

        public void GroupData(int groupLevelToCreate, Guid columnID, ListSortDirection direction)
        {
            // Only nodes exactly one level above the new level regroup their rows; every other
            // node passes the call down to its child nodes. Levels must therefore be created in
            // order: on a root at level 0, GroupData(1, ...) splits its rows into level-1 nodes,
            // and a later GroupData(2, ...) reaches each of those and splits their rows. Calling
            // level 2 first changes nothing, because the root's Value then holds rows, not nodes.
            if (this.GroupLevel == (groupLevelToCreate - 1))
            {                
                // Rows are grouped by the value the given column has in each row, and each group
                // becomes a new node holding that group's rows.
                var gpartmp = from o in Value
                              group o by ColumnsHelper.GetAppointmentDataValueByID(o as PrintDataModel, columnID) into g
                              select new GroupedPrintDataModel(parent, g.Key, groupLevelToCreate, columnID, g.ToArray());

                IEnumerable<GroupedPrintDataModel> gparsorted;
                // Sorting by KeyObject uses the default comparer, so the keys of one level must be
                // comparable with each other; otherwise the sort throws.
                if (direction == ListSortDirection.Ascending) gparsorted = gpartmp.OrderBy(g => g.KeyObject);
                else gparsorted = gpartmp.OrderByDescending(g => g.KeyObject);

                // ToArray runs the grouping and sorting once, so each child node, and its
                // GetKeyObject call, is created a single time.
                object[] gpar = gparsorted.ToArray();
                Value = gpar;
            }
            else
            {
                foreach (var subp in this.Value)
                {
                    var subgp = subp as GroupedPrintDataModel;
                    if (subgp != null) subgp.GroupData(groupLevelToCreate, columnID, direction);
                }
            }
        }

        public XElement Serialize(IPrintSerializableParent parent)
        {
            // Produces a GroupedPrintData element with GroupLevel, KeyString and a Value element
            // that holds each child's serialization in order, recursing down to the rows.
            XElement gpde = new XElement("GroupedPrintData");
            gpde.Add(new XElement("GroupLevel", this.GroupLevel));
            gpde.Add(new XElement("KeyString", KeyString));
            List<XElement> l1 = new List<XElement>();
            // Every item in Value must implement IPrintSerializable, or the loop throws
            // InvalidCastException. The children receive the argument parent, not the field.
            foreach (IPrintSerializable ips in this.Value) { l1.Add(ips.Serialize(parent)); }
            gpde.Add(new XElement("Value", l1));
            return gpde;
        }

        public string ToString(IPrintSerializableParent parent)
        {
            StringBuilder sb = new StringBuilder();
            // Key text on its own line, then each child's text followed by a line break, so nested
            // groups appear under their heading in order.
            sb.AppendLine(KeyString);
            foreach (IPrintSerializable ips in this.Value) sb.AppendLine(ips.ToString(parent));
            return sb.ToString();
        }

        private object GetKeyObject()
        {            
            // Reads the group column for this node's level; if there is no column at that index,
            // the indexer throws.
            var groupCol = parent.GetGroupColumns()[GroupLevel];

            object gp = this.Key;
            if (groupCol.IsColumnGroup)
            {
                // With sub-columns, the key text joins each sub-column's formatted value for this
                // key with a comma and a space, so values A and B give A, B. The Count check keeps
                // Aggregate from receiving an empty sequence, on which it would throw.
                if ((groupCol.AvailableSubPrintColumns.Count > 0)) //hierarchie sloupcu
                {
                    gp = groupCol.AvailableSubPrintColumns
                        .Select(item => string.Format(string.IsNullOrEmpty(item.ContentStringFormat) ? "{0}" : item.ContentStringFormat,
                            parent.GetValueByColumnChainedByGroupedColumn(groupCol.ID, Key, item.ID))
                        ).Aggregate((f, s) => f + ", " + s);
                }
                else //standardni sloupec
                {
                    // Without sub-columns, the value of the column named by ShowColumnID is
                    // formatted instead; if that column is not found, the raw Key is kept.
                    var pcid = groupCol.ShowColumnID;
                    var cd = parent.GetColumnDataByID(pcid);
                    if (cd!=null) gp = string.Format(string.IsNullOrEmpty(cd.ContentStringFormat) ? "{0}" : cd.ContentStringFormat,
                            parent.GetValueByColumnChainedByGroupedColumn(groupCol.ID, Key, pcid)
                        );
                }
            }
            // For a group column that is not a column group, the raw Key is returned unchanged and
            // KeyString formats it later.
            return gp;
        }
    }
    #endregion
}
