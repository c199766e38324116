/*
 * Holds a user's calendar permission settings and moves them to and from JSON with
 * Newtonsoft.Json. Reading, editing and defining working hours each get an "all calendars" flag, a
 * "someone else's calendars" flag and a Guid list; the remaining settings are Forbid switches plus
 * a read-only mode. Static factories build preset profiles. The constructor, the JSON loader and
 * ToJson all pass through CheckGuidArrays, so the three Guid lists are never null right after
 * those steps. A small wrapper class pairs a permission set with an auth user id.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Newtonsoft.Json;

namespace cz.valvivex.com.EBooking;

[DataContract(Namespace = "http://cz.valvivex.com/", Name = nameof(UserPermissions))]
public class UserPermissions
{
    /// <summary>
    /// Backing fields for the properties below; any bool field the constructor does not set starts
    /// out false.
    /// </summary>
    private bool _allowDefWHAllCalendars;
    private bool _allowDefWHSomeoneElsesCalendars;
    private Guid[] _allowedDefWHCalendars;
    private Guid[] _allowedEditCalendars;
    private bool _allowEditAllCalendars;
    private bool _allowEditSomeoneElsesCalendars;
    private Guid[] _allowedReadCalendars;
    private bool _allowReadAllCalendars;
    private bool _allowReadSomeoneElsesCalendars;
    private bool _forbidCreateHistoricalAppointment;
    private bool _forbidDefineActivityCategories;
    private bool _forbidDefineCalendars;
    private bool _forbidClickDocWebCalOpen;
    private bool _forbidClickDocAppApproval;
    private bool _forbidDefineWorkingHours;
    private bool _forbidMultipleAppointmentsTimeSlot;
    private bool _forbidOrderOutOfWorkingHoursMyCalendar;
    private bool _forbidOrderOutOfWorkingHoursSomeoneElsesCalendar;
    private bool _forbidToOrder;
    private bool _readOnlyMode;

    /// <summary>
    /// Defaults: the three "all calendars" flags are true, every Forbid flag and ReadOnlyMode are
    /// false, and the three Guid lists become empty arrays.
    /// </summary>
    public UserPermissions()
    {
        _allowReadAllCalendars = true;
        _allowEditAllCalendars = true;
        _allowDefWHAllCalendars = true;
        CheckGuidArrays(this);
    }

    [DataMember]
    public bool AllowDefWHAllCalendars
    {
        get => _allowDefWHAllCalendars;
        set => _allowDefWHAllCalendars = value;
    }

    [DataMember]
    public bool AllowDefWHSomeoneElsesCalendars
    {
        get => _allowDefWHSomeoneElsesCalendars;
        set => _allowDefWHSomeoneElsesCalendars = value;
    }

    /// <summary>
    /// The setter accepts null, and only CheckGuidArrays, reached from the constructor, the JSON
    /// loader and ToJson, turns it back into an empty array.
    /// </summary>
    [DataMember]
    public Guid[] AllowedDefWHCalendars
    {
        get => _allowedDefWHCalendars;
        set => _allowedDefWHCalendars = value;
    }

    [DataMember]
    public Guid[] AllowedEditCalendars
    {
        get => _allowedEditCalendars;
        set => _allowedEditCalendars = value;
    }

    [DataMember]
    public bool AllowEditAllCalendars
    {
        get => _allowEditAllCalendars;
        set => _allowEditAllCalendars = value;
    }

    [DataMember]
    public bool AllowEditSomeoneElsesCalendars
    {
        get => _allowEditSomeoneElsesCalendars;
        set => _allowEditSomeoneElsesCalendars = value;
    }

    [DataMember]
    public Guid[] AllowedReadCalendars
    {
        get => _allowedReadCalendars;
        set => _allowedReadCalendars = value;
    }

    [DataMember]
    public bool AllowReadAllCalendars
    {
        get => _allowReadAllCalendars;
        set => _allowReadAllCalendars = value;
    }

    [DataMember]
    public bool AllowReadSomeoneElsesCalendars
    {
        get => _allowReadSomeoneElsesCalendars;
        set => _allowReadSomeoneElsesCalendars = value;
    }

    [DataMember]
    public bool ForbidCreateHistoricalAppointment
    {
        get => _forbidCreateHistoricalAppointment;
        set => _forbidCreateHistoricalAppointment = value;
    }

    [DataMember]
    public bool ForbidDefineActivityCategories
    {
        get => _forbidDefineActivityCategories;
        set => _forbidDefineActivityCategories = value;
    }

    [DataMember]
    public bool ForbidDefineCalendars
    {
        get => _forbidDefineCalendars;
        set => _forbidDefineCalendars = value;
    }

    [DataMember]
    public bool ForbidClickDocWebCalOpen
    {
        get => _forbidClickDocWebCalOpen;
        set => _forbidClickDocWebCalOpen = value;
    }

    [DataMember]
    public bool ForbidClickDocAppApproval
    {
        get => _forbidClickDocAppApproval;
        set => _forbidClickDocAppApproval = value;
    }

    [DataMember]
    public bool ForbidDefineWorkingHours
    {
        get => _forbidDefineWorkingHours;
        set => _forbidDefineWorkingHours = value;
    }

    [DataMember]
    public bool ForbidMultipleAppointmentsTimeSlot
    {
        get => _forbidMultipleAppointmentsTimeSlot;
        set => _forbidMultipleAppointmentsTimeSlot = value;
    }

    [DataMember]
    public bool ForbidOrderOutOfWorkingHoursMyCalendar
    {
        get => _forbidOrderOutOfWorkingHoursMyCalendar;
        set => _forbidOrderOutOfWorkingHoursMyCalendar = value;
    }

    [DataMember]
    public bool ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar
    {
        get => _forbidOrderOutOfWorkingHoursSomeoneElsesCalendar;
        set => _forbidOrderOutOfWorkingHoursSomeoneElsesCalendar = value;
    }

    [DataMember]
    public bool ForbidToOrder
    {
        get => _forbidToOrder;
        set => _forbidToOrder = value;
    }

    [DataMember]
    public bool ReadOnlyMode
    {
        get => _readOnlyMode;
        set => _readOnlyMode = value;
    }

    /// <summary>
    /// Matches the constructor defaults but sets every property explicitly, so this preset stays
    /// fixed even if those defaults are altered.
    /// </summary>
    public static UserPermissions GetFullPermissions()
    {
        // The object initializer runs after the constructor, so these assignments overwrite its
        // defaults.
        var fullPerms = new UserPermissions
        {
            AllowDefWHAllCalendars = true,
            AllowDefWHSomeoneElsesCalendars = false,
            AllowedDefWHCalendars = new Guid[0],
            AllowedEditCalendars = new Guid[0],
            AllowEditAllCalendars = true,
            AllowEditSomeoneElsesCalendars = false,
            AllowedReadCalendars = new Guid[0],
            AllowReadAllCalendars = true,
            AllowReadSomeoneElsesCalendars = false,
            ForbidDefineActivityCategories = false,
            ForbidCreateHistoricalAppointment = false,
            ForbidDefineWorkingHours = false,
            ForbidMultipleAppointmentsTimeSlot = false,
            ForbidDefineCalendars = false,
            ForbidClickDocWebCalOpen = false,
            ForbidClickDocAppApproval = false,
            ForbidOrderOutOfWorkingHoursMyCalendar = false,
            ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar = false,
            ForbidToOrder = false,
            ReadOnlyMode = false
        };
        return fullPerms;
    }

    /// <summary>
    /// The opposite preset: every "all calendars" flag is false, every "someone else's" flag is
    /// true with empty Guid lists, and every Forbid flag and ReadOnlyMode are true.
    /// </summary>
    public static UserPermissions GetNewUserPermissions()
    {
        var newPerms = new UserPermissions
        {
            AllowDefWHAllCalendars = false,
            AllowDefWHSomeoneElsesCalendars = true,
            AllowedDefWHCalendars = new Guid[0],
            AllowedEditCalendars = new Guid[0],
            AllowEditAllCalendars = false,
            AllowEditSomeoneElsesCalendars = true,
            AllowedReadCalendars = new Guid[0],
            AllowReadAllCalendars = false,
            AllowReadSomeoneElsesCalendars = true,
            ForbidDefineActivityCategories = true,
            ForbidCreateHistoricalAppointment = true,
            ForbidDefineWorkingHours = true,
            ForbidMultipleAppointmentsTimeSlot = true,
            ForbidDefineCalendars = true,
            ForbidClickDocWebCalOpen = true,
            ForbidClickDocAppApproval = true,
            ForbidOrderOutOfWorkingHoursMyCalendar = true,
            ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar = true,
            ForbidToOrder = true,
            ReadOnlyMode = true
        };
        return newPerms;
    }

    /// <summary>
    /// Starts from the full preset and narrows editing and working-hours definition to the single
    /// doctorCalendar. For reading, the all flag is cleared and the someone-else's flag is set,
    /// while AllowedReadCalendars stays empty. Forbid flags and ReadOnlyMode stay false.
    /// </summary>
    public static UserPermissions GetPermissionsForSister(Guid doctorCalendar)
    {
        var sisterPerms = GetFullPermissions();
        sisterPerms.AllowEditAllCalendars = false;
        sisterPerms.AllowEditSomeoneElsesCalendars = true;
        // A new one-element array is created on each call, replacing the empty list from the full
        // preset.
        sisterPerms.AllowedEditCalendars = new[] { doctorCalendar };
        sisterPerms.AllowDefWHAllCalendars = false;
        sisterPerms.AllowDefWHSomeoneElsesCalendars = true;
        sisterPerms.AllowedDefWHCalendars = new[] { doctorCalendar };
        sisterPerms.AllowReadAllCalendars = false;
        sisterPerms.AllowReadSomeoneElsesCalendars = true;
        return sisterPerms;
    }

    /// <summary>
    /// Newtonsoft.Json builds the object through the parameterless constructor, so properties
    /// missing from json keep the constructor defaults, and lists given as null are then reset to
    /// empty arrays. Because the class carries [DataContract], only [DataMember] properties are
    /// read.
    /// </summary>
    public static UserPermissions GetUserPermissionsFromJson(string json)
    {
        var rv = JsonConvert.DeserializeObject<UserPermissions>(json);
        CheckGuidArrays(rv);
        return rv;
    }

    /// <summary>
    /// Requires all three Guid lists to be non-null, because ToArray is called on each. The
    /// constructor and the JSON loader ensure this, but a setter can assign null. ToArray produces
    /// new arrays of Guid values, so the copy shares no state with this instance.
    /// </summary>
    public UserPermissions DeepCopy()
    {
        var up = new UserPermissions
        {
            AllowDefWHAllCalendars = AllowDefWHAllCalendars,
            AllowDefWHSomeoneElsesCalendars = AllowDefWHSomeoneElsesCalendars,
            AllowedDefWHCalendars = AllowedDefWHCalendars.ToArray(),
            AllowedEditCalendars = AllowedEditCalendars.ToArray(),
            AllowEditAllCalendars = AllowEditAllCalendars,
            AllowEditSomeoneElsesCalendars = AllowEditSomeoneElsesCalendars,
            AllowedReadCalendars = AllowedReadCalendars.ToArray(),
            AllowReadAllCalendars = AllowReadAllCalendars,
            AllowReadSomeoneElsesCalendars = AllowReadSomeoneElsesCalendars,
            ForbidDefineActivityCategories = ForbidDefineActivityCategories,
            ForbidCreateHistoricalAppointment = ForbidCreateHistoricalAppointment,
            ForbidDefineWorkingHours = ForbidDefineWorkingHours,
            ForbidMultipleAppointmentsTimeSlot = ForbidMultipleAppointmentsTimeSlot,
            ForbidDefineCalendars = ForbidDefineCalendars,
            ForbidClickDocWebCalOpen = ForbidClickDocWebCalOpen,
            ForbidClickDocAppApproval = ForbidClickDocAppApproval,
            ForbidOrderOutOfWorkingHoursMyCalendar = ForbidOrderOutOfWorkingHoursMyCalendar,
            ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar = ForbidOrderOutOfWorkingHoursSomeoneElsesCalendar,
            ForbidToOrder = ForbidToOrder,
            ReadOnlyMode = ReadOnlyMode
        };
        return up;
    }

    /// <summary>
    /// Normalizes this instance itself before serializing, so any null lists on the caller's object
    /// become empty arrays as a side effect, and the JSON shows [] instead of null.
    /// </summary>
    public string ToJson()
    {
        CheckGuidArrays(this);
        return JsonConvert.SerializeObject(this);
    }

    /// <summary>
    /// Replaces each null Guid list with an empty array and leaves non-null lists, even empty ones,
    /// as they are.
    /// </summary>
    private static void CheckGuidArrays(UserPermissions up)
    {
        if (up.AllowedReadCalendars == null)
        {
            up.AllowedReadCalendars = new Guid[0];
        }

        if (up.AllowedEditCalendars == null)
        {
            up.AllowedEditCalendars = new Guid[0];
        }

        if (up.AllowedDefWHCalendars == null)
        {
            up.AllowedDefWHCalendars = new Guid[0];
        }
    }
}

/// <summary>
/// Pairs an auth user id with a permission set. Both are fixed at construction, and the wrapper
/// keeps the given UserPermissions reference rather than a copy, so later changes to that object
/// show through.
/// </summary>
public class UserPermissionsCacheWrapper
{
    public UserPermissionsCacheWrapper(string authuserid, UserPermissions up)
    {
        AuthUserId = authuserid;
        UserPerm = up;
    }

    public string AuthUserId { get; private set; }

    public UserPermissions UserPerm { get; private set; }
}
