/*
 * Prompts for a date, starting from the given date or the current time. Enter returns the
 * validated value as the window result, and Escape returns null.
 */
using CxControls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EBooking.Forms
{
  /// <summary>
  /// Interaction logic for GoToDate.xaml
  /// </summary>
  public partial class GoToDate : UserControl
  {
    public GoToDate(DateTime? initialDate)
    {
      InitializeComponent();
      if (initialDate != null)
        dateTb.Value = initialDate;
      else
        dateTb.Value = DateTime.Now;
    }

    private void dateTb_PreviewKeyDown(object sender, KeyEventArgs e)
    {

    }

    private void dateTb_PreviewKeyUp(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Return)
      {
        dateTb.Validate();
        // An invalid date keeps the window open and leaves the key unhandled.
        if (dateTb.IsError)
          return;
        this._QuitMyWnd(dateTb.Value);
        e.Handled = true;
      }

      if (e.Key == Key.Escape)
      {
        this._QuitMyWnd(null);
        e.Handled = true;
      }
    }
  }
}
