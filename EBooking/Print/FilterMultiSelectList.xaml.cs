/*
 * Drives a pick-list popup. Typing pushes the trimmed search text into the MultiSelectListModel
 * data context. Save quits the hosting window with true, while close and Escape quit it with null,
 * each only when _IsMyWndReady is true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;

namespace EBooking.Print
{
	/// <summary>
	/// Interaction logic for FilterMultiSelectList.xaml
	/// </summary>
	public partial class FilterMultiSelectList : UserControl
	{
		public FilterMultiSelectList()
		{
			this.InitializeComponent();
		}

		private void closeBt_Click(object sender, RoutedEventArgs e)
		{
			if(this._IsMyWndReady())
				this._QuitMyWnd(null);
		}

		private void CxTextBox_TextChanged(object sender, TextChangedEventArgs e)
		{
			MultiSelectListModel searchModel = this.DataContext as MultiSelectListModel;
			// Trimming makes whitespace-only input search for an empty string.
			string searchTxt = (sender as CxTextBox).Text.Trim();
			
			if (searchModel != null)
			{
				searchModel.SearchText = searchTxt;
			}
		}

		private void saveBt_Click(object sender, RoutedEventArgs e)
		{
			if(this._IsMyWndReady())
				this._QuitMyWnd(true);
		}

		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Escape)
			{
				if (this._IsMyWndReady())
					this._QuitMyWnd(null);

				// Marked handled even when no window is ready, so Escape does not reach the
				// focused child.
				e.Handled = true;
			}
		}
	}
}
