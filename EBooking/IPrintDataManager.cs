/*
 * Read-only print settings: the AisType and AisUrl strings and the print type app setting.
 */
namespace EBooking
{
    using System.ServiceModel;

    using EbookingContract;

    using cz.valvivex.com.EBooking;

    using EBooking.EServices;

    public interface IPrintDataManager
    {
        #region Public Properties

        string AisType { get; }

        string AisUrl { get; }

        string PrintTypeAppSetting { get; }

        #endregion
    }
}
