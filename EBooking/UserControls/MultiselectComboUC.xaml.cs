/*
 * Opens a multi-select list as a bubble dialog beside the arrow button and passes the user's
 * choice back to the view model. The data context decides whether activities or free-time blocks
 * are picked; with any other data context, the button does nothing.
 */
namespace EBooking.UserControls {
    using System.Windows;
    using System.Windows.Controls;
    using EBooking.UserControlsModels;
    using CxControls;

    /// <summary>
    /// Interaction logic for MultiselectComboUC.xaml
    /// </summary>
    public partial class MultiselectComboUC : UserControl {
        public MultiselectComboUC() {
            InitializeComponent();
        }
        /// <summary>
        /// The list model comes from the view model and is disposed once the dialog closes. Only a
        /// non-null dialog result applies its selection.
        /// </summary>
        private void sourceWHExcTB_IoShowPicker(object sender, RoutedEventArgs e) {
            if(this.DataContext is MultiselectComboActivitiesModel) {
                MultiselectComboActivitiesModel model = this.DataContext as MultiselectComboActivitiesModel;
                using(MultiSelectListModel mulModel = model.GetMultiSelectListModel("Vybranné činnosti")) {
                    MultiSelectList multiSelectList = new MultiSelectList() { DataContext = mulModel };
                    object res = multiSelectList._ShowAsDialogBub(sender as Button, CxControls.ParkingMode.BestFit, CxControls.QuitMode.ClickOut, CxControls.CxBubble.BubblePointerEnum.Left);
                    if(res != null) {
                        model.SetActiveActivity(mulModel);
                    }
                }
            } else if(this.DataContext is MultiselectComboFreeTimeBlocksModel) {
                MultiselectComboFreeTimeBlocksModel model = this.DataContext as MultiselectComboFreeTimeBlocksModel;
                using(MultiSelectListModel mulModel = model.GetMultiSelectListModel("Vybranné činnosti")) {
                    MultiSelectList multiSelectList = new MultiSelectList() { DataContext = mulModel };
                    object res = multiSelectList._ShowAsDialogBub(sender as Button, CxControls.ParkingMode.BestFit, CxControls.QuitMode.ClickOut, CxControls.CxBubble.BubblePointerEnum.Left);
                    if(res != null) {
                        model.SetActiveFreeTimeBlocks(mulModel);
                    }
                }
            }
        }
    }
}
