/*
 * Holds either a real patient or a virtual one behind one type, with PatientType telling which
 * field is set. The other field is always null, and all three are fixed at construction.
 */
namespace EBooking
{
    public class AbstractPatient
    {
        /// <summary>
        /// Marks which of the two readonly patient fields the object carries.
        /// </summary>
        public enum AbstractPatientType
        {
            Real,
            Virtual
        }

        /// <summary>
        /// Reálný pacient, pokud je objekt reálným pacientem, přídavání a mazání se děje vzhledem k tomuto objektu
        /// </summary>
        public readonly cz.valvivex.com.EBooking.Patient PatientReal;

        /// <summary>
        /// Typ abstraktního pacienta (vizte typ AbstractPatientType)
        /// </summary>
        public readonly AbstractPatientType PatientType;

        /// <summary>
        /// Virtuální pacient, pokud je objekt virtuálním pacientem, přídavání a mazání se děje vzhledem k tomuto objektu
        /// </summary>
        public readonly PatientVirtual PatientVirtual;

        /// <summary>
        /// Inicializuje objekt typu AbstractPatient s virtuálním pacientem
        /// </summary>
        /// <param name="patientVirtual">Objekt virtuálního pacienta</param>
        public AbstractPatient(PatientVirtual patientVirtual)
        {
            PatientVirtual = patientVirtual;
            PatientReal = null;

            // PatientType follows the constructor used, not the argument, so it stays Virtual even
            // when patientVirtual is null.
            PatientType = AbstractPatientType.Virtual;
        }

        /// <summary>
        /// Inicializuje objekt typu AbstractPatient s reálným pacientem
        /// </summary>
        /// <param name="patientReal">Objekt reálného pacienta</param>
        public AbstractPatient(cz.valvivex.com.EBooking.Patient patientReal)
        {
            PatientVirtual = null;
            PatientReal = patientReal;

            PatientType = AbstractPatientType.Real;
        }

        public override string ToString()
        {
            // Only a real patient produces text: REAL: followed by name, Rc and PatientAisId
            // separated by vertical bars; a virtual patient gives an empty string.
            string result = string.Empty;

            if (PatientType == AbstractPatientType.Real)
            {
                result = string.Format("REAL: {0} | {1} | {2}", PatientReal.Name, PatientReal.Rc, PatientReal.PatientAisId);
            }

            return result;
        }
    }
}
