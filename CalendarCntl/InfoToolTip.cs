/*
 * Tooltip whose content is a single UI element given at construction.
 */
namespace CalendarCntl
{
  public class InfoToolTip : System.Windows.Controls.ToolTip
  {
    private InfoToolTip()
      : base()
    {}
    
    public InfoToolTip(System.Windows.UIElement elm)
    : this()
    {
      this.Content = elm;
    }
  }  
}
