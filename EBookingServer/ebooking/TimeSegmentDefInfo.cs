using System;
using cz.valvivex.com.EBooking;

namespace EBooking
{
	/// <summary>
	/// Informace o jednom timesegmentu, ktery bud existuje v AISu (a vraci se pri PendingAppointmentRequests), 
	///  nebo o takovem, ktery ma vzniknout.
	/// Info o timesegmentu ziskane pres MPAgenda2 prichazi v primem eWayi (1, 3 nebo FF), 
	///  do PAR se ale dostavaji v RequestParams a jsou jasne zakodovane v JSON reprezentaci 
	/// 
	/// </summary>
	public class TimeSegmentDefInfo
	{
		// je to AIS ID timesegmentu 1. (kteryz je jedinym pokud StatementType = 1) nebo 3.1 tykajiciho se prirozde dnu v oblasti kalendare 
		public Guid TimeSegmentId { get; set; }

		// statementType je informace o konkretni definici opakovani.  Pro kalendar z AISu na nej odkazuje z polozky 1. tabulka statement_in_cal
		// Pro jednorazove vytvoreni TimeSegmentu na nej odkazuje polozka 1. ts_bdg
		public RepeatPeriod repeatPeriod { get; set; }   //v pripade prirozenych dnu je atribut repeatPeriod (TimeSegmentDefInfo.statementType) vazan na datum, rok K<konkretni den>

		// konkretni datum pro kalendarni akci, v pripade prirozenych svatku je veskere opakovani zavisle na roku(date_day) jinak web service by generoval jen jeden rok(tam kde date_year je stejne jako zadane startDate.Year)
		public DateTime startDate { get; set; }

		public System.DayOfWeek dayType { get; set; }
		public Guid calendarId { get; set; }
	}

}
