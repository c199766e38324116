/*
 * Holds a virtual patient's name, Rc value and note. Its fields are assigned only in the
 * constructor and are read through getter-only properties.
 */
namespace EBooking
{
    public class PatientVirtual
    {
        public PatientVirtual(string name, string rc, string note)
        {
            this.rc = rc;
            this.name = name;
            this.note = note;
        }

        public string Name
        {
            get
            {
                return name;
            }
        }

        public string Note
        {
            get
            {
                return note;
            }
        }

        public string Rc
        {
            get
            {
                return rc;
            }
        }

        private string name;

        private string note;

        private string rc;
    }
}
