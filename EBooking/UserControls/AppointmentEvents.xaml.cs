/*
 * Lists appointment events and history entries. Double-clicking an entry's label is forwarded to
 * that entry's own model. AppointmentEventDataTemplateSelector picks a plain or expandable
 * template from the entry's data type, its protocol flags and its action type.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;
using EbookingContract;

namespace EBooking.UserControls {
    /// <summary>
    /// Interaction logic for AppointmentEvents.xaml
    /// </summary>
    public partial class AppointmentEvents : UserControl {
        public AppointmentEvents() {
            InitializeComponent();
        }

        private void CxLabel_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
            // The sender's DataContext is the clicked entry's AppointmentEventModel, not the
            // control's DataContext.
            var model = (sender as FrameworkElement).DataContext as AppointmentEventModel;
            if (model != null) {
                model.DoubleClick();
            }
        }
    }

    public class AppointmentEventDataTemplateSelector : DataTemplateSelector {
        public override DataTemplate SelectTemplate(object itemModel, DependencyObject container) {
            var element = container as FrameworkElement;
            ProtocolInfo data = ((AppointmentEventModel)itemModel).Info;

            // The types are compared exactly, so a subclass of EventData or HistoryData falls
            // through to the final SimpleTemplate.
            if (data.GetType() == typeof(EventData)) {
                return element.FindResource("SimpleTemplate") as DataTemplate;
            } else if (data.GetType() == typeof(HistoryData)) {
                var historyData = data as HistoryData;
                // Entries with the Tablet flag get the expandable template only for Create; Change
                // entries get the simple one however long their change list is.
                if (historyData.ProtocolType.HasFlag(ProtocolType.Tablet)) {
                    if (historyData.ActionType == ActionType.Create) {
                        return element.FindResource("SimpleExpandableTemplate") as DataTemplate;
                    }
                    else {
                        return element.FindResource("SimpleTemplate") as DataTemplate;
                    }
                }
                else {
                    switch (historyData.ActionType) {
                        case ActionType.Create:
                            return element.FindResource("SimpleExpandableTemplate") as DataTemplate;
                        case ActionType.Modify:
                            // A Change entry with no items in ChangeList has nothing to expand and
                            // gets the simple template; one with 3 changes gets
                            // HistoryExpandableTemplate.
                            if(historyData.ChangeList.Count == 0) {
                                return element.FindResource("SimpleTemplate") as DataTemplate;
                            }
                            return element.FindResource("HistoryExpandableTemplate") as DataTemplate;
                        default: return element.FindResource("SimpleTemplate") as DataTemplate;
                    }
                }
            }
            // Fallback for entries that are neither EventData nor HistoryData.
            return element.FindResource("SimpleTemplate") as DataTemplate;
        }

    }
}
