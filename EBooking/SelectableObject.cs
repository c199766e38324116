/*
 * One item of a multi-select list: the object it stands for, the text shown and whether it is checked.
 * Every change of IsSelected is announced, so the list model can hand it to its strategy.
 */
using System.ComponentModel;

namespace EBooking
{
    public class SelectableObject : ISelectable, INotifyPropertyChanged
    {
        private bool isSelected;

        public SelectableObject(object data, string title)
            : this(data, title, false)
        {
        }

        public SelectableObject(object data, string title, bool selected)
        {
            SelectedObject = data;
            Title = title;
            isSelected = selected;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                if (isSelected != value)
                {
                    isSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public object SelectedObject { get; }

        public string Title { get; }

        public override string ToString() => Title;
    }
}
