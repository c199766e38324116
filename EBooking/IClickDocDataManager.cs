/*
 * ClickDoc integration calls. They cover activation with an environment and client credentials,
 * triggers for patient and correlator updates, patient sync settings, status reads, and building a
 * web calendar link.
 */
namespace EBooking {
    public interface IClickDocDataManager {
        /// <summary>
        /// The client secret is typed as a Guid, not a string.
        /// </summary>
        void ClickDocActivation(EbookingContract.ClickDoc.ClickDocEnvironment environment, System.Guid clientId, System.Guid clientSecret);
        void ClickDocPatientsRunUpdate();
        void ClickDocCorrelatorsRunUpdate();
        void ClickDocSetPatientsSync(EbookingContract.ClickDoc.ClickDocPatsSyncMode pats_sync_mode, string pats_sync_extsystem);
        cz.valvivex.com.EBooking.ClickDocCorrelators GetClickDocCorrelators();
        cz.valvivex.com.EBooking.ClickDocInfo GetClickDocInfo();
        string GetClickDocWebCalUserLink(System.Guid calendarId, EbookingContract.ClickDoc.ClickDocLinkDestination linkDestination);
    }
}
