/*
 * Holds a module name and version number as an IInitModule for start-up data.
 */
using EBooking;

namespace EBooking
{
    public class InitModule : IInitModule
    {
        public string Module { get; set; }

        public int Version { get; set; }
    }
}
