/*
 * Bindable holder for one face: its checked state, its colour brush and its label.
 */
using cz.valvivex.com.EBooking;
using System.Windows.Media.Converters;

namespace EBooking
{
public class WHTimeFacesPresenterModel
{
public bool FaceChecked { get; set; }
public System.Windows.Media.SolidColorBrush FaceColor { get; set; }
public string FaceLabel { get; set; }
}
}
