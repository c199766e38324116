using System.ComponentModel;
namespace EBooking
{
    using cz.valvivex.com.EBooking;

    public interface IWHExceptionModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        /// <summary>
        /// Gets a value indicating whether this instance is edit mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is edit mode; otherwise, <c>false</c>.
        /// </value>
        bool IsEditMode { get; }

        WHExceptionPresenter SelectedItem { get; }
        #endregion

        /// <summary>
        /// Called when [all day event set].
        /// </summary>
        void AllDayEventSet();
    }
}
