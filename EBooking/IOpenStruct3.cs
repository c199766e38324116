/*
 * Adds a read-only Guid to the open arguments.
 */
using System;

namespace EBooking {
    public interface IOpenStruct3 : IOpenStruct2, IOpenStruct {
        Guid Guid_ZZ { get; }
    }
}
