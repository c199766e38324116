/*
 * Three enums that IDataManagerServer takes as parameters: ClickDocEnvironment in
 * ClickDocActivation, ClickDocLinkDestination in GetClickDocWebCalUserLink and
 * ClickDocPatsSyncMode in ClickDocSetPatientsSync. Each numbers its members from zero, so
 * default(T) is ACCEPTANCE, SMART_AGENDA and NONE respectively.
 */
namespace EbookingContract.ClickDoc {
    using System.Runtime.Serialization;
    
    public enum ClickDocEnvironment {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ACCEPTANCE = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PRODUCTION = 1,
    }
    
    public enum ClickDocLinkDestination {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SMART_AGENDA = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DASHBOARD = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        PENDING_APPOINTMENTS = 2,
    }
    
    public enum ClickDocPatsSyncMode {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NONE = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ALL = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SELECTED = 2,
    }
}
