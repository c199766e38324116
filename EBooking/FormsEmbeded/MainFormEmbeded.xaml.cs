/*
 * An empty user control whose only work is loading its XAML layout, which is a bare Grid.
 */
using System.Windows;
using System.Windows.Controls;

namespace EBooking.FormsEmbeded
{
	/// <summary>
	/// Interaction logic for MainFormEmbeded.xaml
	/// </summary>
	public partial class MainFormEmbeded : UserControl
	{
		public MainFormEmbeded()
		{
			InitializeComponent();
		}
	}
}
