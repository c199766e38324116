/*
 * Read-only server and shared-folder settings common to the module's initialization contracts.
 */
namespace EBooking {
    public interface IEmessageInitStruct {
        string AisType { get; }
        string AisUrl { get; }
        string G2SharedFolderRootDir { get; }
        string ServerName { get; }
        string ServerPort { get; }
    }
}
