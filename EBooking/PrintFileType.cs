/*
 * Print output file kinds, PDF zero and TXT one.
 */
namespace EBooking
{
    public enum PrintFileType
    {
        PDF = 0,
        TXT = 1,
    }
}
