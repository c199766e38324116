/*
 * Content control that holds an arbitrary Value and raises ValueChanged when a differing value is
 * set. Subclasses place their editor in Content and may override OnValueChanged to keep it in
 * sync.
 */
namespace CxControls
  {
  public class IoPresenter: System.Windows.Controls.ContentControl
    {
    public delegate void IoPresenter_ValueChangedEventHandler( object sender, object value );
    public event IoPresenter_ValueChangedEventHandler ValueChanged;

    object _value;
    /// <summary>
    /// Hides ContentControl.Content with a protected setter, so through this type only the control
    /// itself and its subclasses assign the content.
    /// </summary>
    public new virtual object Content
      {
      get
        {
        return base.Content;
        }
      protected set
        {
        base.Content = value;
        }
      }

    public IoPresenter()
      {
      Content = null;
      }

    public IoPresenter(object value) : this()
      {
      Value = value;
      }

    public object Value
      {
      get
        {
        return _value;
        }

      set
        {
        if ( !object.Equals( value, _value ) )
          {
          _value = value;
          OnValueChanged( _value );
          }
        }
      }

    protected virtual void OnValueChanged( object value )
      {
      if ( ValueChanged != null )
        ValueChanged( this, value );
      }
    }

  }
