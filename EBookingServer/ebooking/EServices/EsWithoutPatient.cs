namespace EBooking.EServices
{
  /// <summary>
  /// Objednávka eServices bez pacienta (ani vxpatientuid, ani broker).
  /// </summary>
  public class EsWithoutPatient : EsAbstractPatient
  {
    public override bool Equals(object obj)
    {
      return obj is EsWithoutPatient;
    }

    public override int GetHashCode()
    {
      return this.ToString().GetHashCode();
    }

    public override string ToString()
    {
      return typeof(EsWithoutPatient).Name;
    }
  }
}
