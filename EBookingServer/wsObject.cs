using ebooking.web.services.aisDat1;
using System;

[System.Serializable]
[System.Xml.Serialization.XmlInclude(typeof(medicalContent))]
[System.Xml.Serialization.XmlInclude(typeof(prescriptionReceipt))]
[System.Xml.Serialization.XmlInclude(typeof(appointmentConfiguration))]
[System.Xml.Serialization.XmlInclude(typeof(bookableTime))]
[System.Xml.Serialization.XmlInclude(typeof(calendarAppointmentTypeRelation))]
[System.Xml.Serialization.XmlInclude(typeof(physicianAppointmentTypeRelation))]
[System.Xml.Serialization.XmlInclude(typeof(timeSlot))]
[System.Xml.Serialization.XmlInclude(typeof(esCalendar))]
[System.Xml.Serialization.XmlInclude(typeof(appointmentType))]
[System.Xml.Serialization.XmlInclude(typeof(physician))]
[System.Xml.Serialization.XmlInclude(typeof(errorObject))]
[System.Xml.Serialization.XmlInclude(typeof(prescription))]
[System.Xml.Serialization.XmlInclude(typeof(message))]
[System.Xml.Serialization.XmlInclude(typeof(systemSpecification))]
[System.Xml.Serialization.XmlInclude(typeof(patient))]
[System.Xml.Serialization.XmlInclude(typeof(appointment))]
[System.Xml.Serialization.XmlInclude(typeof(orderableDrug))]
[System.Xml.Serialization.XmlInclude(typeof(contactDetail))]
[System.Xml.Serialization.XmlInclude(typeof(address))]
[System.Xml.Serialization.XmlInclude(typeof(organization))]
[System.Xml.Serialization.XmlInclude(typeof(appointmentReceipt))]
[System.Xml.Serialization.XmlInclude(typeof(timeLockSequence))]
[System.CodeDom.Compiler.GeneratedCode("svcutil", "4.6.1055.0")]
[System.Diagnostics.DebuggerStepThrough]
[System.ComponentModel.DesignerCategory("code")]
[System.Xml.Serialization.XmlType(Namespace = "http://www.valvivex.com/assist")]
public abstract class wsObject
{
  protected wsObject()
  {
  }
}
