/*
 * Models a day-by-day timeline between a left and a right date, with one ScalePartModel per day
 * sharing a width derived from the control width. Render shifts the window and rebuilds the parts,
 * and Zoom widens or narrows it within fixed day limits. GoToDate jumps to a date and keeps the
 * span, and ResizeScales only changes widths. OffSet adds up how far, in days, the left edge has
 * moved since construction or the last GoToDate. CurrentScaleWidth stays zero until Render with a
 * width or Zoom supplies a control width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using EBooking.WorkingHours;

namespace EBooking.WorkingHours
{
    public class ScaleModel : INotifyPropertyChanged, IScaleModel, IScalePartParent
    {
        #region Fields
        
        private const int MIN_DAYS_DISPLAYED = 30;
        private const int MAX_DAYS_DISPLAYED = 360;
        private DateTime leftDate;
        private IScaleParent parent;
        private DateTime rightDate;

        /// <summary>
        /// A trace switch named after the lowercased type name, enabled by default.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(ScaleModel).Name.ToLowerInvariant(),
               "Protokoluje rozhranni " + typeof(ScaleModel).ToString(), "1");

        #endregion Fields

        #region Constructors

        public ScaleModel(IScaleParent parent)
        {
            this.parent = parent;
            this.Scales = new ScalePartModel[0];
            _offset = 0;
            InitDayInterval();
        }

        #endregion Constructors

        #region Properties

        public event PropertyChangedEventHandler PropertyChanged;

        public double ActualRenderedWidth
        {
            get
            {
                // Example: 92 parts at 10 px give 920.
                return this.Scales.Count() * CurrentScaleWidth;
            }
        }

        public bool CalendarWHEditAllowed
        {
            get
            {
                return parent.CalendarWHEditAllowed;
            }
        }

        public double CurrentScaleWidth { get; private set; }

        public DateTime FirstVisibleDate
        {
            get { return leftDate; }
        }

        public DateTime LastVisibleDate
        {
            get { return rightDate; }
        }

        private int _offset;

        [Bindable(true)]
        public int OffSet
        {
            get
            {
                return _offset;
            }
            set
            {
                _offset = value;
                OnPropertyChanged("OffSet");
            }
        }

        public Action<ScalePartModel[]> RenderService { get; set; }

        public ScalePartModel[] Scales { get; private set; }

        #endregion Properties

        #region Methods

        public void CreateNewRule(DateTime dateTime, cz.valvivex.com.EBooking.WHRuleType type)
        {
            parent.CreateNewRule(dateTime, type, null);
        }

        public void GoToDate(DateTime date)
        {
            OffSet = 0;

            // The span is truncated to whole days, since leftDate carries the time of day from
            // DateTime.Now.
            int daysToadd = (int)(rightDate - leftDate).TotalDays;
            leftDate = date;
            rightDate = leftDate.AddDays(daysToadd);

            // Reuses the last CurrentScaleWidth without recomputing it.
            Render(0);
        }

        public void Render(int offsetToAdd, double scaleControlWidth)
        {
            // The width is divided by the day span plus one. Example: a 92-day span on a 930 px
            // control gives 10 px per part.
            int totaldays = (int)(rightDate - leftDate).TotalDays + 1;
            this.SetCurrentScaleWidth(scaleControlWidth, totaldays);

            Render(offsetToAdd);
        }

        public void Render(int offsetToAdd)
        {
            if (offsetToAdd != 0)
            {
                OffSet += offsetToAdd;
                leftDate = leftDate.AddDays(offsetToAdd);
                rightDate = rightDate.AddDays(offsetToAdd);
            }

            int totaldays = (int)(rightDate - leftDate).TotalDays + 1;

            DateTime tmpDate = leftDate;
            List<ScalePartModel> scales = new List<ScalePartModel>();
            // The loop runs once per day of span, so a 92-day span yields 92 parts starting at
            // leftDate.
            for (int i = 0; i < totaldays - 1; i++)
            {
                ScalePartModel scaleModel = new ScalePartModel(this);
                scaleModel.Width = this.CurrentScaleWidth;
                scaleModel.Date = tmpDate;

                scales.Add(scaleModel);
                tmpDate = tmpDate.AddDays(1);
            }
            
            this.Scales = scales.ToArray();
            // RenderService receives the new parts before the Scales change event is raised.
            if (RenderService != null)
            {
                RenderService(this.Scales);
            }
            OnPropertyChanged("Scales");
        }

        public void ResizeScales(double scaleControlWidth)
        {
            int totaldays = (int)(rightDate  - leftDate).TotalDays + 1;
            this.SetCurrentScaleWidth(scaleControlWidth, totaldays);
            
            // Existing parts are kept, so their dates do not change and RenderService is not
            // called.
            foreach (ScalePartModel item in this.Scales)
            {
                item.Width = this.CurrentScaleWidth;
            }
            OnPropertyChanged("CurrentScaleWidth");
        }


        /// <summary>
        /// When positive is true both edges move out by zoomDaysCount; otherwise both move in. The
        /// new span must be over 30 and under 360 days, or nothing changes. Example: from a 92-day
        /// span, zooming in by 31 gives 30 and is rejected, while zooming out by 7 gives 106 and is
        /// accepted.
        /// </summary>
        public void Zoom(bool positive, int zoomDaysCount, double scaleControlWidth)
        {
            DateTime _endDate;
            DateTime _beginDate;

            if (positive)
            {
                _endDate = rightDate.AddDays(zoomDaysCount);
                _beginDate = leftDate.AddDays(-zoomDaysCount);
            }
            else
            {
                _endDate = rightDate.AddDays(-zoomDaysCount);
                _beginDate = leftDate.AddDays(zoomDaysCount);
            }

            if (_endDate > _beginDate)
            {
                if ((_endDate - _beginDate).TotalDays > MIN_DAYS_DISPLAYED)
                {
                    if ((_endDate - _beginDate).TotalDays < MAX_DAYS_DISPLAYED)
                    {
                        // OffSet follows the left edge: moving it 7 days earlier subtracts 7.
                        OffSet+= (int)(_beginDate - leftDate).TotalDays;

                        rightDate = _endDate;
                        leftDate = _beginDate;

                        Render(0, scaleControlWidth);
                    }
                }
            }
        }
        
        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        private void InitDayInterval()
        {
            // The default window runs three months from the current moment.
            leftDate = DateTime.Now;
            rightDate = leftDate.AddMonths(3);
        }

        private void SetCurrentScaleWidth(double scaleControlWidth, int totaldays)
        {
            this.CurrentScaleWidth = scaleControlWidth / totaldays;
        }

        #endregion Methods
    }
}
