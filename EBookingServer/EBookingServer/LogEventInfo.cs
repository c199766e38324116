/*
 * Plain data holders for event logging, with SmsDetail giving typed read access to the attributes
 * of an SMS XML element. LogEventInfoStumb carries the same event data, login and SMS detail as
 * LogEventInfo, but no appointment or calendar.
 */
using System.Xml;

using cz.valvivex.com.EBooking;

using EbookingContract;

using valvivex.lib.service;

// ReSharper disable once CheckNamespace

namespace EBookingServer
{
	public class LogEventInfo
	{
		public LogEventInfo() { }

		public EventData EventData;
		public ILoginInfo LoginInfo;
		public Appointment Appointment;
		public Calendar Calendar;
		public SmsDetail SmsDetail;
	}

	public class LogEventInfoStumb
	{
		public LogEventInfoStumb() { }

		public EventData EventData;
		public ILoginInfo LoginInfo;
		public SmsDetail SmsDetail;
	}

	/// <summary>
	/// From XML
	/// <![CDATA[
	/// <SMS DataTime="2017-07-20.10:49:02.00" ForenamePac="PACINETUS" IdPac="PAT/103" IdUser="1" InsurancePac="205" MobileTerm="" NameUser="Uzivatel" SmsId="dbf3f40a-1442-4d31-8161-b18b3ad6adf1" SmsIdLink="2017.07.20.10:49:02.00-1-trn_6" SourceId="eBooking2GoSms" SurnamePac="PACIENT" Text="test2">
	/// ]]>
	/// </summary>
	public class SmsDetail
	{
		/// <summary>
		/// Attributes are read on every property access, so later changes to the element show
		/// through. A missing attribute reads as an empty string, as XmlElement.GetAttribute
		/// returns.
		/// </summary>
		XmlElement dataElement;

		public SmsDetail(XmlElement element)
		{
			dataElement = element;
		}
		public string DataTime { get { return dataElement.GetAttribute("DataTime"); } }
		public string ForenamePac { get { return dataElement.GetAttribute("ForenamePac"); } }
		public string IdPac { get { return dataElement.GetAttribute("IdPac"); } }

		/// <summary>
		/// Returns -1 when IdUser is missing, empty or not an integer; for example "1" gives 1,
		/// while "" gives -1.
		/// </summary>
		public int IdUser
		{
			get
			{
				int userId;
				if (!int.TryParse(dataElement.GetAttribute("IdUser"), out userId))
				{
					userId = -1;
				}
				return userId;
			}
		}

		public string InsurancePac { get { return dataElement.GetAttribute("InsurancePac"); } }
		public string MobileTerm { get { return dataElement.GetAttribute("MobileTerm"); } }
		public string NameUser { get { return dataElement.GetAttribute("NameUser"); } }
		public string SmsId { get { return dataElement.GetAttribute("SmsId"); } }
		public string SourceId { get { return dataElement.GetAttribute("SourceId"); } }
		public string SurnamePac { get { return dataElement.GetAttribute("SurnamePac"); } }
		public string Text { get { return dataElement.GetAttribute("Text"); } }
	}
}
