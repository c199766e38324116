/*
 * Pop-up search of a category (colour) by its label. Appointments have the categories 0-29,
 * events without a patient the categories 100-129. Typing filters, Enter or a double click
 * returns the chosen category, Escape returns none.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using cz.valvivex.com.EBooking;
using CxControls;

namespace EBooking.UserControls
{
    public partial class CategorySearch : UserControl
    {
        // event categories start here; appointment categories are below it
        private const int EVENT_CATEGORY_FIRST_ID = 100;

        private readonly Category[] categories;

        public CategorySearch(ICategorySearchModelParent parent, bool eventCategories)
        {
            InitializeComponent();
            categories = (parent.GetCategories() ?? new Category[0])
                .Where(c => eventCategories ? c.Id >= EVENT_CATEGORY_FIRST_ID : c.Id < EVENT_CATEGORY_FIRST_ID)
                .Where(c => !string.IsNullOrWhiteSpace(c.Label))
                .OrderBy(c => c.Label)
                .ToArray();
            ShowCategories(string.Empty);
            Loaded += (s, e) => filterTb.Focus();
        }

        private void ShowCategories(string fragment)
        {
            categoryList.ItemsSource = categories
                .Where(c => string.IsNullOrEmpty(fragment) || c.Label.IndexOf(fragment, StringComparison.CurrentCultureIgnoreCase) >= 0)
                .ToList();
            categoryList.SelectedIndex = 0;
        }

        private void FilterTb_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowCategories(filterTb.Text);
        }

        private void CategoryList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            this._QuitMyWnd(categoryList.SelectedItem);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd(null);
        }

        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    this._QuitMyWnd(categoryList.SelectedItem);
                    e.Handled = true;
                    break;
                case Key.Escape:
                    this._QuitMyWnd(null);
                    e.Handled = true;
                    break;
                case Key.Down:
                    categoryList.SelectedIndex = Math.Min(categoryList.SelectedIndex + 1, categoryList.Items.Count - 1);
                    e.Handled = true;
                    break;
                case Key.Up:
                    categoryList.SelectedIndex = Math.Max(categoryList.SelectedIndex - 1, 0);
                    e.Handled = true;
                    break;
            }
        }
    }
}
