/*
 * Picks the active user from a popup search list, and copies the active user's settings to other
 * users chosen in a multi-select bubble. StartSearchUser is public and anchors the popup to the
 * user-name label, so other code can open it as well as the arrow button. The copy flow takes the
 * selectable users from the model and shows them as a dialog. It hands the chosen objects back to
 * the model and then shows a message saying the copy still has to be saved.
 */
using System.Windows;
using System.Windows.Controls;
using CxControls;

namespace EBooking.UserControls {
    /// <summary>
    /// Interaction logic for ActiveUser.xaml
    /// </summary>
    public partial class ActiveUser : UserControl {
        /// <summary>
        /// Caption and texts used by the copy dialog and its confirmation message box.
        /// </summary>
        private string _copyCaption = "Informace";
        private string _copyOKmsg = "Nastavení zkopírováno. V případe, že chcete oprávnění uložit, stlačte tlačidlo Uložit!";
        private string _copyToBtn = "Kopírovat";
        private string _copyToSelectionTitle = "Kopírovat nastavení na...";

        public ActiveUser() {
            InitializeComponent();
        }

        /// <summary>
        /// Returns the raw popup result, which is null when nothing was chosen; the caller does the
        /// cast.
        /// </summary>
        public object StartSearchUser(ActiveUserModel model) {
            var fe = activeUserNameLabel;
            var anchorPoint = fe.PointToScreen(new Point(-20, 0));
            var userSearch = new UserSearch(model.Users);
            return fe._ShowAsEmptyWnd(userSearch, anchorPoint, quitMode: QuitMode.ClickOut, animationMode: AnimationMode.Fade, animationTime: model.AnimationTime);
        }

        private void arrowUserListButton_Click(object sender, RoutedEventArgs e) {
            var model = this.DataContext as ActiveUserModel;
            if (model != null) {
                object rsObj = StartSearchUser(model);
                if (rsObj != null) {
                    // The `as` cast turns a result of any other type into null, which is then
                    // passed to SetActiveUser.
                    model.SetActiveUser(rsObj as cz.valvivex.com.EBooking.AuthorizedUser);
                }
            }
        }

        private void brushButton_Click(object sender, RoutedEventArgs e) {
            var model = this.DataContext as ActiveUserModel;
            if (model != null) {
                var usersForCopySource = model.GetSelectableUsers();
                // The bubble model is disposed when the using block ends, so the selected objects
                // are read inside the block.
                using (var bubbleModel = new MultiSelectListModel(
                    usersForCopySource,
                    _copyToSelectionTitle,
                    new MultiSelectListStrategySelectAllWithAll(),
                    _copyToBtn)) {
                    var bubbleView = new MultiSelectList() { DataContext = bubbleModel };   // První na místě DataContext
                    var extBtn = sender as Button;
                    object retVal = bubbleView._ShowAsDialogBub(extBtn, point: CxBubble.BubblePointerEnum.Left);
                    if (retVal != null) {
                        var selObjects = bubbleModel.GetSelectedObjects();
                        // An empty selection copies nothing and shows no message.
                        if (selObjects.Count > 0) {
                            model.SetSelectedUsers(selObjects);
                            this._ShowAsMessageBox(_copyCaption, _copyOKmsg, new[] { CxButton.OK }, CxMessageIcons.Help);
                        }
                    }
                }
            }
        }
    }
}
