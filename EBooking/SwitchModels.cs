/*
 * Models of the two switches of the calendar toolbar: orientation (days vertical or horizontal)
 * and grouping (by calendar or by date). Both show and change the values held by the main window
 * model.
 */
using System;
using System.ComponentModel;

namespace EBooking
{
    public class OrientationSwitchModel : IOrientationSwitchItemModelParent, IDisposable
    {
        private readonly IOrientationSwitchModelParent parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public OrientationSwitchModel(IOrientationSwitchModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        public OrientationSwitchItemType SelectedValue
        {
            get { return parent.CalendarControlOrientation; }
            set { parent.CalendarControlOrientation = value; }
        }

        public bool IsVertical
        {
            get { return SelectedValue == OrientationSwitchItemType.Vertical; }
            set { SelectedValue = value ? OrientationSwitchItemType.Vertical : OrientationSwitchItemType.Horizontal; }
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IOrientationSwitchModelParent.CalendarControlOrientation))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedValue)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsVertical)));
            }
        }
    }

    public class GroupingSwitchModel : IGroupingSwitchItemModelParent, IDisposable
    {
        private readonly IGroupingSwitchModelParent parent;

        public event PropertyChangedEventHandler PropertyChanged;

        public GroupingSwitchModel(IGroupingSwitchModelParent parent)
        {
            this.parent = parent;
            this.parent.PropertyChanged += Parent_PropertyChanged;
            ByDateButtonModel = new GroupingSwitchItemModel(this, GroupingSwitchItemtype.ByDate);
            ByCalenButtonModel = new GroupingSwitchItemModel(this, GroupingSwitchItemtype.ByCalen);
        }

        public GroupingSwitchItemModel ByDateButtonModel { get; }

        public GroupingSwitchItemModel ByCalenButtonModel { get; }

        public GroupingSwitchItemtype SelectedValue => parent.GroupByCalen ? GroupingSwitchItemtype.ByCalen : GroupingSwitchItemtype.ByDate;

        public void SelectValue(GroupingSwitchItemtype value)
        {
            parent.SetGroupByCalen(value == GroupingSwitchItemtype.ByCalen);
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
            ByDateButtonModel.Dispose();
            ByCalenButtonModel.Dispose();
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IGroupingSwitchModelParent.GroupByCalen))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedValue)));
            }
        }
    }

    /// <summary>One button of the grouping switch.</summary>
    public class GroupingSwitchItemModel : INotifyPropertyChanged, IDisposable
    {
        private readonly IGroupingSwitchItemModelParent parent;
        private readonly GroupingSwitchItemtype value;

        public event PropertyChangedEventHandler PropertyChanged;

        public GroupingSwitchItemModel(IGroupingSwitchItemModelParent parent, GroupingSwitchItemtype value)
        {
            this.parent = parent;
            this.value = value;
            this.parent.PropertyChanged += Parent_PropertyChanged;
        }

        public bool IsSelected => parent.SelectedValue == value;

        public void ButtonClick()
        {
            parent.SelectValue(value);
        }

        public void Dispose()
        {
            parent.PropertyChanged -= Parent_PropertyChanged;
        }

        private void Parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IGroupingSwitchItemModelParent.SelectedValue))
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
