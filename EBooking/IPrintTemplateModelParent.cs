/*
 * Owner of print templates, giving the template list and refreshes of the data structure and
 * layout.
 */
namespace EBooking
{
    using cz.valvivex.com.EBooking;
    
    public interface IPrintTemplateModelParent
    {
        #region Public Methods and Operators

        PrintTemplate[] GetTemplates();

        void RefreshDataStructure();

        void RefreshPrintLayout();

        #endregion
    }
}
