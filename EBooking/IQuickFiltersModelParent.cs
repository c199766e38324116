/*
 * Owner of quick filters that raises property changes, holds the current filter type and the
 * visibility of duration sums, and returns counts per FilterTypeEnum or EsFilterTypeEnum.
 */
using System.Windows;
namespace EBooking
{
    using System.ComponentModel;

    using cz.valvivex.com.EBooking;

    using EbookingContract;

    public interface IQuickFiltersModelParent : INotifyPropertyChanged
    {
        #region Public Properties

        Visibility DurationSumVisibility { get; }

        FilterTypeEnum SetQuickFilterType { get; set; }

        #endregion

        #region Public Methods and Operators

        int GetFilterCount(FilterTypeEnum type);

        int GetFilterCount(EsFilterTypeEnum type);

        /// <summary>
        /// Duration sums exist only for FilterTypeEnum, not for the EsFilterTypeEnum overload.
        /// </summary>
        int GetFilterDurationSum(FilterTypeEnum type);

        #endregion
    }
}
