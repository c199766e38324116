/*
 * Supplies brush definitions for an embedded calendar as a two-dimensional string table.
 */
namespace EBooking.EmbededFormsModels
{
    public interface IAppEmbededCalendarBrushes
    {
        string[,] GetAppBrushesDefs();
    }
}
