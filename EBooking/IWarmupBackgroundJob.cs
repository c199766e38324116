/*
 * Defines a warmup-failure callback that carries an exception, a message and a stack trace, and a
 * job that accepts a database id and a DataManager.
 */
using System;

namespace EBooking {
    public delegate void WarmupFailedCallback(Exception evrovioInitializedException, string message, System.Diagnostics.StackTrace stackTrace);
    public interface IWarmupBackgroundJob {
        Guid AisDbId { set; }
        IDataManagerParent G2SharedCore { get; }
        void SetDataManagerDelayed(DataManager dataManager);
    }
}
