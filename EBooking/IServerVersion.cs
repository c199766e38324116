/*
 * Two small contracts: one exposes the server Version, the other an AisType string.
 */
namespace EBooking
{
    using System;

    public interface IServerVersion
    {
        #region Public Properties

        Version ServerVersion { get; }

        #endregion
    }

    public interface IPermissionManagerWrapperAisInfo
    {
        #region Public Properties
        string AisType { get; }

        #endregion

    }
}
