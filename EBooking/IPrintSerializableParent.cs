/*
 * Layout values serialized print items read from their parent: maximum row height, font size,
 * header column data and a height per data row.
 */
namespace EBooking
{
    public interface IPrintSerializableParent
    {
        #region Public Properties

        int MaxRowHeight { get; }

        int PrintFontSize { get; }

        #endregion

        ColumnData[] GetHeaderColumnDataCollection();

        double GetPrintDataRowHeight(PrintDataModel model);
    }
}
