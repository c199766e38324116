/*
 * Adapts a calendar control to the embedded-form wrapper contract by re-raising the control's
 * cursor-changed and segments-loaded events as this object's own events, so subscribers never
 * attach to the control directly. Segment lookup searches only the segments the control currently
 * has loaded for its view. The two dialog helpers show their messages through the control's own
 * message box.
 */
using System;
using System.Linq;
using CalendarCntl;
using CalendarCntl.Contract;
using CxControls;
using EBooking.EmbededFormsModels;

namespace EBooking.FormsEmbeded
{
	public class CalenCntlStub : IAppEmbededCalendarCntlWrapper
	{
		private CalendarCntl.CalendarCntl calenCntl;

		public CalenCntlStub(CalendarCntl.CalendarCntl calenCntl)
		{
			this.calenCntl = calenCntl;
			// The forwarding lambdas use ?. so a notification that arrives while nobody has
			// subscribed here is dropped rather than raised.
			this.calenCntl.CursorChangedEvent += (sender, e) =>
			{
				this.CursorChangedEvent?.Invoke(sender, e);
			};
			this.calenCntl.CalenSegmentsLoadedEvent += (sender, e) =>
			{
				this.CalenSegmentsLoadedEvent?.Invoke(sender, e);
			};
		}

		#region IAppEmbededCalendarCntlWrapper Members

		public event CalendarCntl.CalenSegmentsLoadedEventHandler CalenSegmentsLoadedEvent;

		public event CalendarCntl.CursorChangedHandler CursorChangedEvent;

		public IDateSegment GetViewDataSegment(DateTime dateTime,
			Guid calendarFilter)
		{
			IDateSegment seg = null;
			if (this.calenCntl.ViewDateSegments != null)
			{
				// The match needs exact DateTime equality, so a date carrying a time of day finds
				// nothing. The method returns null when no segments are loaded or none match, and
				// the first match otherwise.
				var q = this.calenCntl.ViewDateSegments.Where(x => x.Date == dateTime && x.CalendarId == calendarFilter);
				if (q != null && q.Count() > 0)
				{
					seg = q.First();
				}
			}
			return seg;
		}

		public void _ShowAsMessageErrorBox(string caption, string message)
		{
			this.calenCntl._ShowAsMessageBox(caption, message,
				new CxButton[] { CxButton.OK },
			CxMessageIcons.Error);
		}

		public bool _ShowAsYesNoQuestionBox(string caption, string message)
		{
			var res = this.calenCntl._ShowAsMessageBox(caption, message
				, new CxButton[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Question) as CxButton;
			// Any result other than Yes, including a null result, gives false.
			return res != null && res.SysName == CxButton.Yes.SysName;
		}

		#endregion IAppEmbededCalendarCntlWrapper Members
	}
}
