/*
 * Popup content that shows a bold Title above the items of its DataContext. The XAML binds to
 * Title through the enclosing UserControl, so setting Title updates the heading.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.UserControls
{
    public partial class PermissionUsersOverviewUc : UserControl
    {
        public PermissionUsersOverviewUc()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(string),
                typeof(PermissionUsersOverviewUc),
                new PropertyMetadata(string.Empty));

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }
    }
}
