/*
 * Declares a factory that builds an IG3AssistLifeManager from a transaction id, institution id and
 * key, and a blacklist. Factory and manager are both IDisposable, so each created manager and the
 * factory need disposing. Manager operations report their outcome as EsError values.
 */
using EBooking.EServices;
using valvivex.lib.service;
using EBookingServer.g3assist;
using System;

namespace EBookingServer.EServices
{
	public interface IG3AssistFactoryParent
	{
		string ServerVersion { get; }
	}

	public interface IG3AssistFactory:IDisposable
	{
		IG3AssistLifeManager CreateG3assist(string transId, string vxInstitutionId, string vxInstitutionKey, InstitutionBlacklist institutionBlacklist);
	}

	public interface IG3AssistLifeManager:IDisposable
	{
		EsError AdjustAppointment(System.Xml.XmlElement updatesE);
		EsError CreateAppointment(EBooking.EServices.AppointmentRequest appointmentXml, bool skipNotification);
		EsError[] CreateAppointments(EBooking.EServices.AppointmentRequest[] AppointmentXmls);
		/// <summary>
		/// The pending appointments come back through the out XmlElement, while the returned
		/// EsError carries the status.
		/// </summary>
		EsError GetPendingAppointments(out System.Xml.XmlElement result);
		EsError PerformAppointmentRequestOperation(cz.valvivex.com.EBooking.OperationType Operation, EBooking.EServices.AppointmentRequest[] AppointmentXmls);
	}
}
