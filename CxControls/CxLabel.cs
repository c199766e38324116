/*
 * A Label subclass whose only change is to look up its default style by the CxLabel type in the
 * theme.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace CxControls
{
    public class CxLabel : Label
    {
        static CxLabel()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CxLabel), new FrameworkPropertyMetadata(typeof(CxLabel)));
        }

        public CxLabel()
            : base()
        {
        }

    }
}
