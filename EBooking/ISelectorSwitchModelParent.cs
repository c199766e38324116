/*
 * Two owner contracts for selector switches, both raising property changes: one holds a settable
 * DisplayRangeTypeEx, the other the selected button tag and a setter taking a tag string.
 */
using System.ComponentModel;
namespace EBooking
{
    using cz.valvivex.com.EBooking;

    public interface ISelectorSwitchModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        DisplayRangeTypeEx DisplayRangeEx { get; set; }

        #endregion
    }

    public interface ISelectorSwitchItemModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        string SelectedButtonTag { get; }

        #endregion

        #region Public Methods and Operators

        void SetSelectedValue(string tag);

        #endregion
    }
}
