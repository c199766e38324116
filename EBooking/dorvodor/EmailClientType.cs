#region

using System;

#endregion

namespace dorvodor
{
    /// <summary>
    ///     Holds the email client type
    /// </summary>
    public enum EmailClientType
    {
        NONE = 0,
        MS_OUTLOOK = 1,
        OUTLOOK_EXPR = 2,
        THUNDERBIRD = 4,
        WINDOWSLIVE = 8,
        WIN8MAIL = 16,
        UNKNOWN = 32,
        MAPICLIENT = 64,
        MAILTOCLIENT = 128
    }

    /// <summary>
    ///     Holdes email start metod type
    /// </summary>
    [Flags]
    public enum EmailStartMethodType
    {
        NONE = 1,
        NATIVE = 2,
        MAPI = 4,
        MAILTO = 8
    }
}
