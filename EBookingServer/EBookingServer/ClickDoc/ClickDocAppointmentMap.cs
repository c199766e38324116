    /*
     * Pairs an appointment's Guid with its ClickDoc id, with value equality over both, so that
     * maps can be compared or used as hash keys.
     */
    using System;

    namespace EBookingServer.ClickDoc
    {
    public class ClickDocAppointmentMap : IEquatable<ClickDocAppointmentMap>
    {
    public Guid? AppointmentIdAis { get; set; }
    public string AppointmentIdClickDoc { get; set; }

    /// <summary>
    /// Both ids must match. Two null Guids count as equal, and the strings are compared ordinally,
    /// with null equal to null.
    /// </summary>
    public bool Equals(ClickDocAppointmentMap other)
    {
    bool res = false;
    if (other != null)
    if (AppointmentIdAis.Equals(other.AppointmentIdAis) &&
    string.Equals(AppointmentIdClickDoc, other.AppointmentIdClickDoc))
    res = true;
    return res;
    }

    public override bool Equals(object obj)
    {
    if (obj == null)
    return false;
    if (ReferenceEquals(this, obj))
    return true;
    if (obj.GetType() != GetType())
    return false;
    return Equals(obj as ClickDocAppointmentMap);
    }

    /// <summary>
    /// Combines both ids with the 17/31 scheme. A null id adds 0, so equal maps always hash
    /// equally.
    /// </summary>
    public override int GetHashCode()
    {
    unchecked
    {
    int hash = 17;
    hash = hash * 31 + AppointmentIdAis.GetHashCode();
    hash = hash * 31 + (AppointmentIdClickDoc != null ? AppointmentIdClickDoc.GetHashCode() : 0);
    return hash;
    }
    }

    /// <summary>
    /// Gives "guid|clickdocId"; a null part prints as empty.
    /// </summary>
    public override string ToString()
    {
    return string.Format("{0}|{1}", AppointmentIdAis, AppointmentIdClickDoc);
    }
    }
    }
