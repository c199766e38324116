/*
 * Names one module and its integer version, as listed in IInitStruct.Modules.
 */
using System;

namespace EBooking {
    public interface IInitModule {
        string Module { get; set; }
        int Version { get; set; }
    }
}
