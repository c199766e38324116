using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CxControls
{
    /// <summary>
    /// Picker listing the items of an IoEnumList (their presenter, else their text); a click or Enter
    /// on an item quits with the item's value.
    /// </summary>
    public class IoPicker_Enum : IoPicker
    {
        private readonly ListBox _list;

        public IoPicker_Enum()
        {
            _list = new ListBox() { MaxHeight = 300 };
            _list.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(List_MouseLeftButtonUp), true);
            _list.KeyDown += List_KeyDown;
            Content = _list;
        }

        /// <summary>
        /// items offered, set by the owner field before showing
        /// </summary>
        public IoEnumList EnumList { get; set; }

        public override void Init(object value)
        {
            base.Init(value);
            foreach (ListBoxItem old in _list.Items)
                old.Content = null; // an item presenter can sit in one list item only
            _list.Items.Clear();
            if (EnumList == null) return;
            foreach (IoEnumItem item in EnumList)
            {
                ListBoxItem li = new ListBoxItem() { Content = (object)item.Presenter ?? item.Text, Tag = item };
                _list.Items.Add(li);
                if (object.Equals(item.Value, value)) _list.SelectedItem = li;
            }
            if (_list.SelectedItem != null) _list.ScrollIntoView(_list.SelectedItem);
        }

        private void Pick()
        {
            ListBoxItem li = _list.SelectedItem as ListBoxItem;
            if (li == null) return;
            Value = ((IoEnumItem)li.Tag).Value;
            Quit();
        }

        private void List_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_list.SelectedItem != null && ((ListBoxItem)_list.SelectedItem).IsMouseOver) Pick();
        }

        private void List_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                e.Handled = true;
                Pick();
            }
        }
    }
}
