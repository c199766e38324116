namespace EBooking.EServices
{
    public enum UploadedConfigurationOutOfDateStatus
    {
        /// <summary>
        /// SDE in EBookng client can be outdated, but it can be also on the correct version and just the caching doesn't allow to check it
        /// </summary>
        Unknown,

        /// <summary>
        /// Client's SDE is the same as server's (and is not an archaic one)
        /// </summary>
        UptoDate,

        /// <summary>
        /// Client's SDE is different from the server's one
        /// </summary>
        OutOfDate,

        /// <summary>
        /// Client's SDE is from old version of eservices and such version is no more supported
        /// </summary>
        Archaic,

        /// <summary>
        /// SDE is missed in the server side -> EService is missed
        /// </summary>
        Missed
    }
}
