using cz.valvivex.com.EBooking;
using EBooking;
using EbookingContract;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// A row of the patient search without a server: the note shown for a patient with to-do tasks.
    /// </summary>
    public class PatientSearchItemModelTests
    {
        [Fact]
        public void The_note_of_a_patient_with_a_task_keeps_the_task_label_and_the_patient_note_apart()
        {
            var patient = new Patient { PatientAisId = "103", Name = "Černý Tomáš", Rc = "7003123456" };
            var item = new PatientSearchItemModel(new PatientSearchItemData(patient, null, new[] { new ToDoTask { Label = "Kontrola" } }), null);
            item.PatientNote = "Preferuje ranní termíny";

            Assert.EndsWith("Kontrola | Preferuje ranní termíny", item.Note);
        }
    }
}
