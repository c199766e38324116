/*
 * Print layout settings on top of IGroupedPrintDataModelParent: edit mode, maximum row height,
 * font size, plan mode and all values of a column.
 */
namespace EBooking
{
    using cz.valvivex.com.EBooking;

    using System;

    public interface IPrintLayoutModelParent : IGroupedPrintDataModelParent
    {
        #region Public Properties

        bool IsLayoutEdit { get; }

        Int32 MaxRowHeight { get; }

        Int32 PrintFontSize { get; }

        PrintPlanModeEnum PrintPlanMode { get; }

        #endregion

        object[] GetAllValuesFromData(Guid columnID);
    }
}
