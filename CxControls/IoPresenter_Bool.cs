/*
 * Check box presenter: checking or unchecking sets Value to true or false, and any Value set from
 * outside is mirrored back onto the CxChecker.
 */
using System.Windows;
using System.Windows.Controls;

namespace CxControls
  {
  public class IoPresenter_Bool : IoPresenter
    {
    public CxChecker CheckBox;
    public IoPresenter_Bool()
      : base()
      {
      CheckBox = new CxChecker();
      CheckBox.Margin = new Thickness( 3 );
      CheckBox.Checked += _checkbox_Checked;
      CheckBox.Unchecked += _checkbox_Unchecked;
      Content = CheckBox;

      }

    protected override void OnValueChanged( object value )
      {
      base.OnValueChanged( value );
      // Anything that is not a bool, including null, shows as unchecked; for example, Value =
      // "yes" unchecks the box but keeps the string as Value.
      if ( value is bool )
        {
        if ((bool)value)
          CheckBox.IsChecked = true;
        else
          CheckBox.IsChecked = false;
        }
      else
        CheckBox.IsChecked = false;
      }


    private void _checkbox_Checked( object sender, RoutedEventArgs e )
      {
      Value = true;
      }
    private void _checkbox_Unchecked( object sender, RoutedEventArgs e )
      {
      Value = false;
      }
    }
  }
