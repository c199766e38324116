using System.Xml;

namespace EBooking.EServices
{
  /// <summary>
  /// Pacient eServices předávaný do G2 (MapUsrE) jako XML element.
  /// </summary>
  public interface IEservicesPatient
  {
    XmlElement Element { get; }
  }
}
