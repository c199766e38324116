/*
 * Gives the two patient kinds value equality. Each type compares its own fields with ordinal
 * string equality, and its hash code is the hash of its ToString text, which starts with the type
 * name followed by every compared field. Objects that are equal therefore always produce the same
 * text and hash.
 */
using System;

namespace EBooking.EServices
{
  public class EsPatient : EsAbstractPatient
  {
    public readonly string VxPatientUid;

    public EsPatient(string vxpatientuid)
    {
      VxPatientUid = vxpatientuid;
    }

    public override bool Equals(object obj)
    {
      bool res = obj is EsPatient;
      if (res)
      {
        // Two instances with null uids are equal, since string.Equals treats two nulls as equal.
        res = string.Equals(VxPatientUid, ((EsPatient)obj).VxPatientUid);
      }

      return res;
    }

    public override int GetHashCode()
    {
      // Hashing the formatted text includes the type name, e.g. "EsPatient|abc", so it matches
      // Equals for the same uid.
      return this.ToString().GetHashCode();
    }

    public override string ToString()
    {
      return string.Format("{0}|{1}", typeof(EsPatient).Name, VxPatientUid);
    }
  } //EsPatient

  public class EsPatientWithBroker : EsAbstractPatient
  {
    public readonly string BrokerVxPatientUid;
    public readonly string DayofbirthRaw;
    public readonly string FirstName;
    public readonly string LastName;

    public EsPatientWithBroker(string brokerVxpatientuid, string firstname, string lastname, string dayofbirth)
    {
      BrokerVxPatientUid = brokerVxpatientuid;
      FirstName = firstname;
      LastName = lastname;
      DayofbirthRaw = dayofbirth;
    }

    public override bool Equals(object obj)
    {
      bool res = obj is EsPatientWithBroker;
      if (res)
      {
        EsPatientWithBroker epb = (EsPatientWithBroker)obj;

        // Every one of the four fields must match; a difference in any one makes the objects
        // unequal.
        res = (string.Equals(this.BrokerVxPatientUid, epb.BrokerVxPatientUid) &&
            (string.Equals(this.DayofbirthRaw, epb.DayofbirthRaw)) &&
            (string.Equals(this.FirstName, epb.FirstName)) &&
            (string.Equals(this.LastName, epb.LastName))
            );
      }

      return res;
    }

    public override int GetHashCode()
    {
      return this.ToString().GetHashCode();
    }

    public override string ToString()
    {

      // string.Format writes null fields as empty text, so a null field and an empty field hash
      // the same even though Equals tells them apart.
      return string.Format("{0}|{1}|{2}|{3}|{4}", typeof(EsPatientWithBroker).Name, this.LastName, this.FirstName, this.BrokerVxPatientUid, this.DayofbirthRaw);
    }
  }
}
