namespace EBooking.ClickDoc
{
    public enum ApprovalStatus
    {
        None = 0,
        Cekajici = 1,
        Schvaleno = 2,
        Zamitnuto = 3,
        Zruseno = 4
    }

    public enum AppointmentDataType
    {
        PatientAppointment = 1, //zaznam z tbl_cz_valvivex_com_ebooking_appointment je namapovany na aktivni pacienta v AISu
        GeneralAppointment = 2 //zaznam z tbl_cz_valvivex_com_ebooking_appointment je nenamapovany na aktivniho pacienta v Aisu nebo neni namapovany na existujciho pacienta v AISu
    }
}
