/*
 * Provides an enum validator for AppointmentFace and a small presenter for colour choices.
 * MyFaceItem pairs a colour string with a caption. MyFacePresenter shows the caption in white
 * inside a grey-bordered label whose background brush comes from that colour. When a new
 * MyFaceItem value arrives, it updates both the caption and the brush colour.
 */
using cz.valvivex.com.EBooking;
using CxControls;

namespace CalendarCntl
{
  public class IoValidator_AppointmentFace : IoValidator_Enum<AppointmentFace>
  {
    public IoValidator_AppointmentFace()
      : base()
    { }
  }

  
  //-------------------------------


  public class MyFaceItem
  {
    /// <summary>
    /// The colour string is turned into a brush or colour through the ToSolidBrush and ToSolidColor
    /// extensions, with opacity 1.
    /// </summary>
    public string Color;
    public string Text;

    public MyFaceItem(string color, string text)
    {
      this.Color = color;
      this.Text = text;
    }
  }

  //-------------------------------

  public class MyFacePresenter : IoPresenter
  {
    /// <summary>
    /// The presenter keeps this brush because the label's Background points to it. OnValueChanged
    /// changes its Color in place, which recolours the label without assigning a new background.
    /// </summary>
    private System.Windows.Media.SolidColorBrush Brush;
    private System.Windows.Controls.Label TEXT_LABEL;

    public MyFacePresenter()
      : this(null)
    { }

    public MyFacePresenter(MyFaceItem item)
    {
      System.Windows.Controls.Border ugo = new System.Windows.Controls.Border
      {
        Width = double.NaN,
        Margin = new System.Windows.Thickness(1.0),
        BorderBrush = System.Windows.Media.Brushes.Gray,
        BorderThickness = new System.Windows.Thickness(1.0),
        Background = System.Windows.Media.Brushes.White,
        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
      };

      // A null item or null colour gives a new default-colour brush, so Brush is never null when
      // OnValueChanged writes to it.
      if (item != null && item.Color != null)
        Brush = item.Color.ToSolidBrush(1);
      else
        Brush = new System.Windows.Media.SolidColorBrush();

      System.Windows.Controls.Label lbl = new System.Windows.Controls.Label
      {
        Height = 20.0,
        Width = 105.0,
        Content = item == null ? null : item.Text,
        Margin = new System.Windows.Thickness(0.0),
        Padding = new System.Windows.Thickness(0.0),
        HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch,
        VerticalAlignment = System.Windows.VerticalAlignment.Stretch,
        HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center,
        VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
        Foreground = System.Windows.Media.Brushes.White,
        Background = Brush
      };
      TEXT_LABEL = lbl;
      ugo.Child = lbl;
      this.Content = ugo;
    }

    /// <summary>
    /// Only MyFaceItem values update the caption and colour; other values are just passed to the
    /// base class.
    /// </summary>
    protected override void OnValueChanged(object value)
    {
      base.OnValueChanged(value);
      if (value is MyFaceItem)
      {
        TEXT_LABEL.Content = ((MyFaceItem)value).Text;
        Brush.Color = ((MyFaceItem)value).Color.ToSolidColor(1);
      }
    }
  }
}
