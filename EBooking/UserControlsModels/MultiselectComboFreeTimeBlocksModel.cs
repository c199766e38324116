namespace EBooking.UserControlsModels
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Model of a MultiselectComboUC that picks the user's free-time blocks (technological breaks)
    /// kept in the settings model (parent).
    /// </summary>
    public class MultiselectComboFreeTimeBlocksModel : INotifyPropertyChanged
    {
        /// <summary>Select-all object that tells the multi-select list to show no select-all entry.</summary>
        public static readonly Guid ALL_ITEMS_SELECTED = new Guid("0d8a4e62-91f3-4b7c-a6d5-2c3e8f1b7a90");

        private readonly IMultiselectComboFreeTimeBlocksModelParent parent;

        public MultiselectComboFreeTimeBlocksModel(IMultiselectComboFreeTimeBlocksModelParent parent)
        {
            this.parent = parent;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Labels of the selected free-time blocks, or "žádné".</summary>
        public string SelectionTitle
        {
            get { return MultiselectComboHelper.SelectionTitle(this.parent.SelectedFreeTimeBlocksAllItems); }
        }

        public MultiSelectListModel GetMultiSelectListModel(string title)
        {
            return MultiselectComboHelper.CreateListModel(this.parent.SelectedFreeTimeBlocksAllItems, title, ALL_ITEMS_SELECTED);
        }

        /// <summary>Takes the choice confirmed in the multi-select list.</summary>
        public void SetActiveFreeTimeBlocks(MultiSelectListModel listModel)
        {
            this.parent.SelectedFreeTimeBlocksAllItems = MultiselectComboHelper.ApplySelection(this.parent.SelectedFreeTimeBlocksAllItems, listModel.GetSelectedObjects());
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("SelectionTitle"));
            }
        }
    }
}
