/*
 * Initialization data the host passes to Init2. It re-declares the shared server settings with
 * setters, hiding the read-only base members, and adds certificate, key, serial, module and
 * product fields.
 */
namespace EBooking {
    public interface IInitStruct : IEmessageInitStruct {
        new string AisType { get; set; }
        new string AisUrl { get; set; }
        string Certificate { get; set; }
        new string G2SharedFolderRootDir { get; set; }
        string Key { get; set; }
        IInitModule[] Modules { get; set; }
        string[] Products { get; set; }
        string Serial { get; set; }
        new string ServerName { get; set; }
        new string ServerPort { get; set; }
    }
}
