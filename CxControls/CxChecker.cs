/*
 * A CheckBox subclass whose only change is to look up its default style by the CxChecker type.
 */
using System.Windows;
using System.Windows.Controls;

namespace CxControls
{
    public class CxChecker : CheckBox
    {
        static CxChecker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(CxChecker), new FrameworkPropertyMetadata(typeof(CxChecker)));
        }
    }
}
