/*
 * Builds the rows of a patient search result and parses the anchor text that goes with each row.
 * PatientSearchAnchor classifies the text as a to-do anchor when its fourth pipe-separated field
 * is pac_todo, and as a G2 anchor otherwise, wrapping the whole text in AnchorToDo or AnchorG2.
 * PatientSearchItemData copies patient fields, the anchor text and the patient's tasks. It derives
 * HasTask and NearestTaskEndDate from those tasks without serializing them.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;

namespace EbookingContract
{
    /// <summary>
    /// Pac is fixed at construction and exposed read-only.
    /// </summary>
    public class AnchorG2
    {
        private string pac;

        public AnchorG2(string pac)
        {
            this.pac = pac;
        }

        
        public string Pac { get { return this.pac; } }
    }

    /// <summary>
    /// Unlike AnchorG2, Pac here can be replaced after construction.
    /// </summary>
    public class AnchorToDo
    {
        private string pac;
        public AnchorToDo(string pac)
        {
            Pac = pac;
        }

        public string Pac { get { return this.pac; } set { this.pac = value; } }
    }

    public class PatientSearchAnchor
    {
        private AnchorG2 anchorG2;
        private AnchorToDo anchorToDo;

        public PatientSearchAnchor(string anchor)
        {
            // Split runs only for the test, so Pac keeps every field. Example: a|b|c|pac_todo has
            // four fields with pac_todo at index 3 and becomes a to-do anchor; a|b|c, the shape
            // GetDepricatedAnchor produces, has three fields and becomes G2.
            if (!string.IsNullOrEmpty(anchor) && anchor.Split('|').Length > 3 && anchor.Split('|')[3] == "pac_todo")
            {
                this.toDoAnchor(new AnchorToDo(anchor));
            }
            else if (!string.IsNullOrEmpty(anchor))
            {
                this.g2Anchor(new AnchorG2(anchor));
            }
        }

        public PatientSearchAnchor(AnchorG2 anchor) => this.g2Anchor(anchor);
        public PatientSearchAnchor(AnchorToDo anchor) => this.toDoAnchor(anchor);

        /// <summary>
        /// When unset, each get returns a fresh instance with an empty Pac, so callers never
        /// receive null, but writes to a placeholder's Pac are not kept.
        /// </summary>
        public AnchorG2 AnchorG2 { get => this.anchorG2 ?? new AnchorG2(""); private set => this.anchorG2 = value; }
        public AnchorToDo AnchorToDo { get => this.anchorToDo ?? new AnchorToDo(""); private set => this.anchorToDo = value; }

        public AnchorType Type { get; private set; }
        public bool IsEmpty => false;
        public bool IsToDo => this.Type == AnchorType.Todo;

        /// <summary>
        /// Each helper stores one anchor and sets the matching Type; the other anchor field stays
        /// null.
        /// </summary>
        private void g2Anchor(AnchorG2 anchor)
        {
            this.AnchorG2 = anchor;
            this.Type = AnchorType.G2;
        }

        private void toDoAnchor(AnchorToDo anchor)
        {
            this.AnchorToDo = anchor;
            this.Type = AnchorType.Todo;
        }

        public enum AnchorType
        {
            Todo, G2
        }
    }

    [DataContract(Namespace = "http://cz.valvivex.com/")]
    public class PatientSearchItemData
    {
        /// <summary>
        /// pac must not be null, since its members are read directly; tasks may be null, which
        /// HasTask and NearestTaskEndDate treat like an empty array.
        /// </summary>
        public PatientSearchItemData(cz.valvivex.com.EBooking.Patient pac, string anchor, ToDoTask[] tasks)
        {
            this.PatientAisId = pac.PatientAisId;
            this.Rc = pac.Rc;
            this.Name = pac.Name;
            this.Excluded = pac.Excluded;  
            this.HasAbsenceExcused = pac.HasPoorPresenceNotPresentedButExcused; 
            this.HasAbsenceRude = pac.HasPoorPresenceNotPresentedNotExcused;
            this.Anchor = anchor;
            this.Tasks = tasks;
        }

        [DataMember]
        public string Anchor { get; set; }

        [DataMember]
        public bool HasAbsenceExcused { get; set; }

        [DataMember]
        public bool HasAbsenceRude { get; set; }

        /// <summary>
        /// Not a data member: it is computed from Tasks on each read and is not serialized, and
        /// neither is NearestTaskEndDate.
        /// </summary>
        public bool HasTask => this.Tasks != null && this.Tasks.Length > 0;

        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public bool Excluded { get; set; }

        public DateTime NearestTaskEndDate
        {
            get
            {
                var endDate = DateTime.MaxValue;
                if (this.Tasks != null && this.Tasks.Length > 0)
                {
                    // OrderBy sorts by end date, then the stable OrderByDescending moves tasks
                    // that have a date ahead of those without, keeping the earlier order, so First
                    // is the earliest set date. Example: null, 5 May, 2 May sorts to 2 May, 5 May,
                    // null.
                    var date = this.Tasks.OrderBy(x => x.EndDate).OrderByDescending(x => x.EndDate.HasValue).First().EndDate;
                    // date stays null only when no task has an end date, which leaves MaxValue.
                    if (date != null)
                    {
                        endDate = date.Value;
                    }
                }
                return endDate;
            }
        }

        [DataMember]
        public string PatientAisId { get; set; }

        [DataMember]
        public string Rc { get; set; }

        [DataMember]
        public ToDoTask[] Tasks { get; set; }

        public static string GetDepricatedAnchor(cz.valvivex.com.EBooking.Patient pat)
        {
            return string.Format("{0}|{1}|{2}", pat.Name, pat.Rc, pat.PatientAisId);
        }

        public override string ToString()
        {
            // Each task is rendered through its own ToString, joined with commas; null Tasks gives
            // an empty last field.
            return string.Format("{0}|{1}|{2}|{3}", this.Name, this.Rc, this.PatientAisId, this.Tasks == null ? string.Empty : string.Join<ToDoTask>(",", this.Tasks));
        }
    }
}
