/*
 * Owner of print data rows that raises property changes, extends IAppointmentEventsDataManager and
 * tracks selected and double-clicked PrintDataModel rows.
 */
using System.ComponentModel;
namespace EBooking
{
    public interface IPrintDataModelParent : INotifyPropertyChanged, IAppointmentEventsDataManager
    {
        #region Public Properties 

        PrintDataModel SelectedApp { get; }

        #endregion

        #region Public Methodsw
        
        void ChangeDoubleclickedApp(PrintDataModel newSelectedApp);

        void ChangeSelectedApp(PrintDataModel newSelectedApp);

        #endregion 
    }
}
