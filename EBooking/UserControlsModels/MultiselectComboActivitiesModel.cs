namespace EBooking.UserControlsModels
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using EbookingContract;

    /// <summary>
    /// Model of a MultiselectComboUC that picks the activities for which an SMS of one action type
    /// (new, changed or cancelled appointment) is sent. The items live in the settings model
    /// (parent); a confirmed choice is written back there and saved with the settings.
    /// </summary>
    public class MultiselectComboActivitiesModel : INotifyPropertyChanged
    {
        /// <summary>Select-all object that tells the multi-select list to show no select-all entry.</summary>
        public static readonly Guid ALL_ITEMS_SELECTED = new Guid("6f1c2b8e-3a57-4d1e-9b0c-5e2f7a9d4c11");

        private readonly IMultiselectComboActivitiesModelParent parent;
        private readonly SmsForActionTypeEnum smsForActionType;

        public MultiselectComboActivitiesModel(IMultiselectComboActivitiesModelParent parent, SmsForActionTypeEnum smsForActionType)
        {
            this.parent = parent;
            this.smsForActionType = smsForActionType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Labels of the selected activities, or "žádné".</summary>
        public string SelectionTitle
        {
            get { return MultiselectComboHelper.SelectionTitle(this.Items); }
        }

        public MultiSelectListModel GetMultiSelectListModel(string title)
        {
            return MultiselectComboHelper.CreateListModel(this.Items, title, ALL_ITEMS_SELECTED);
        }

        /// <summary>Takes the choice confirmed in the multi-select list.</summary>
        public void SetActiveActivity(MultiSelectListModel listModel)
        {
            this.Items = MultiselectComboHelper.ApplySelection(this.Items, listModel.GetSelectedObjects());
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("SelectionTitle"));
            }
        }

        private SelectableObject[] Items
        {
            get
            {
                switch (this.smsForActionType)
                {
                    case SmsForActionTypeEnum.ChDateApp:
                        return this.parent.SmsForChDateSelectedActivitiesAllItems;
                    case SmsForActionTypeEnum.CancelApp:
                        return this.parent.SmsForStornoSelectedActivitiesAllItems;
                    default:
                        return this.parent.SmsSelectedActivitiesAllItems;
                }
            }
            set
            {
                switch (this.smsForActionType)
                {
                    case SmsForActionTypeEnum.ChDateApp:
                        this.parent.SmsForChDateSelectedActivitiesAllItems = value;
                        break;
                    case SmsForActionTypeEnum.CancelApp:
                        this.parent.SmsForStornoSelectedActivitiesAllItems = value;
                        break;
                    default:
                        this.parent.SmsSelectedActivitiesAllItems = value;
                        break;
                }
            }
        }
    }

    /// <summary>What the two multi-select combo models share.</summary>
    internal static class MultiselectComboHelper
    {
        public static string SelectionTitle(SelectableObject[] items)
        {
            string[] selected = (items ?? new SelectableObject[0]).Where(i => i.IsSelected).Select(i => i.Title).ToArray();
            return selected.Length == 0 ? "žádné" : string.Join(", ", selected);
        }

        /// <summary>A list model over copies of the items, so a cancelled dialog changes nothing.</summary>
        public static MultiSelectListModel CreateListModel(SelectableObject[] items, string title, Guid noSelectAll)
        {
            List<ISelectable> copies = (items ?? new SelectableObject[0])
                .Select(i => (ISelectable)new SelectableObject(i.SelectedObject, i.Title, i.IsSelected))
                .ToList();
            IMultiSelectListStrategy strategy = new MultiSelectListStrategySelectAllWithoutAll(string.Empty, noSelectAll, false);
            return new MultiSelectListModel(copies, title, strategy, "Vybrat", "");
        }

        public static SelectableObject[] ApplySelection(SelectableObject[] items, List<object> selectedObjects)
        {
            return (items ?? new SelectableObject[0])
                .Select(i => new SelectableObject(i.SelectedObject, i.Title, selectedObjects.Contains(i.SelectedObject)))
                .ToArray();
        }
    }
}
