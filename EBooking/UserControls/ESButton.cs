/*
 * Button of the e-services (online booking) state in the working-hours editor: it is shown while
 * the practice uses e-services and offers the upload (synchronisation) of the calendar definitions.
 * Its look follows the e-services model of the DataContext (Eservices.ESButtonVisibility,
 * Eservices.ESButtonTooltip).
 */
using System.Windows.Controls;
using System.Windows.Data;

namespace EBooking.UserControls
{
    public class ESButton : Button
    {
        public ESButton()
        {
            Content = "Synchronizovat e-služby";
            SetBinding(VisibilityProperty, new Binding("Eservices.ESButtonVisibility") { FallbackValue = System.Windows.Visibility.Collapsed });
            SetBinding(ToolTipProperty, new Binding("Eservices.ESButtonTooltip"));
        }
    }
}
