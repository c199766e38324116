/*
 * Tooltip content for a day segment, with no logic beyond loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace EBooking.WorkingHours;

/// <summary>
/// Interaction logic for DaySegmentTooltip.xaml
/// </summary>
public partial class DaySegmentTooltip : UserControl
{
    public DaySegmentTooltip()
    {
        InitializeComponent();
    }
}
