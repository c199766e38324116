/*
 * Binds one WHRuleDef to a date-scale view. It keeps the original rule and copies its id, start
 * date, type and day definitions into fields that can be edited. It works out its pixel margin and
 * width from the IScaleModel's first visible date and column width. Selection runs through the
 * parent's SelectedRule stream: ShowRule publishes a RuleSelectInfo to it, and each presenter
 * subscribed to that stream sets IsSelected by whether the published rule has its Id. Deleting,
 * copying and looking up users are passed to the parent. While the parent is in edit mode,
 * deleting and showing do nothing.
 */
using cz.valvivex.com.EBooking;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace EBooking.WorkingHours
{
    public class WHRuleDefPresenter : WHRuleAbstract, INotifyPropertyChanged, IDisposable
    {
        DayDefinition[] dayDefinitions;
        Guid id;
        /// <summary>
        /// Disposed and cleared in Dispose, so later selections no longer reach this presenter.
        /// </summary>
        IDisposable selectedRuleSubscription;
        DateTime startDate;
        WHRuleType type;
        bool _canExecute;
        DateTime _endDate;
        /// <summary>
        /// Unmodified source rule. It supplies CalendarId and UserID, it is what DeleteRule sends,
        /// and GoToOriginalState reloads day definitions from it.
        /// </summary>
        WHRuleDef _origRule;
        IWHRuleModelParent _parent;
        IScaleModel _scaleParent;
        ICommand _showRuleCommand;

        public WHRuleDefPresenter(WHRuleDef r, IScaleModel scaleParent, IWHRuleModelParent parent)
        {
            _origRule = r;
            _scaleParent = scaleParent;
            _parent = parent;
            _canExecute = true;

            // Every published selection reaches this callback, including the one this presenter
            // sends from ShowRule. A null Rule deselects this presenter.
            this.selectedRuleSubscription = parent.SelectedRule.Subscribe((ruleselect) =>
                {
                    this.IsSelected = ruleselect.Rule != null && ruleselect.Rule.Id == Id;
                    OnPropertyChanged("IsSelected");
                });

            id = r.Id;
            startDate = r.StartDate;
            type = r.Type;

            // A null DaysDefinitions is replaced by an empty array before GetAllDateDayDefinitions
            // runs; the setter and GoToOriginalState do the same.
            dayDefinitions = GetAllDateDayDefinitions(r.DaysDefinitions ?? new DayDefinition[] { });
        }

        /// <summary>
        /// Only this overload sets the end date. The three-argument one leaves it at
        /// default(DateTime), which RuleWidth and ToString then use.
        /// </summary>
        public WHRuleDefPresenter(WHRuleDef wHRuleDef, IScaleModel scaleModel, IWHRuleModelParent ruleParent, DateTime endDate)
            : this(wHRuleDef, scaleModel, ruleParent)
        {
            this._endDate = endDate;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public Guid CalendarId { get { return _origRule.CalendarId; } }

        public bool CalendarWHEditAllowed { get { return _scaleParent.CalendarWHEditAllowed; } }

        public ICopyRulesModelParent CopyRuleDataManager { get { return _parent.CopyRuleDataManager; } }

        public DayDefinition[] DaysDefinitions
        {
            get { return this.dayDefinitions; }
            set
            {
                dayDefinitions = GetAllDateDayDefinitions(value ?? new DayDefinition[] { });
            }
        }

        public DateTime EndDate { get { return _endDate; } set { _endDate = value; } }

        public TimeSpan EndTime { get; set; }

        public Guid Id { get { return this.id; } }

        [Bindable(true)]
        public bool IsSelected { get; set; }

        public double RuleLeftMargin
        {
            get
            {
                // Whole days from the first visible date, times the column width, plus half a
                // column, minus one pixel. With a column of 20 and a start 3 days in, 3*20 + 10 -
                // 1 = 69, or 60 after the shift below for types other than YearGuarantee.
                double left = (StartDate.Date - _scaleParent.FirstVisibleDate.Date).TotalDays * _scaleParent.CurrentScaleWidth + (_scaleParent.CurrentScaleWidth / 2) - 1;
                // deifnicni pravidla zarucna netreba posouvat.
                if (Type != WHRuleType.YearGuarantee) left -= 9;
                return left;
            }
        }

        [Bindable(true)]
        public Thickness RuleMargin { get { return new Thickness(RuleLeftMargin, 0, 0, 0); } }

        public bool RuleOperationsEnabled { get { return !_parent.IsEditMode; } }

        [Bindable(true)]
        public double RuleWidth
        {
            get
            {
                // Types other than YearGuarantee and ONE_WEEK, such as ONE_DAY, get a fixed
                // 20-pixel marker.
                double width = 20;
                if (Type == WHRuleType.YearGuarantee)
                {
                    double maxWidth = _scaleParent.ActualRenderedWidth;
                    double ruleWidthInDays = (EndDate - StartDate).TotalDays;
                    double ruleLeftMargin = RuleLeftMargin;

                    // A YearGuarantee bar covers its days plus one column and is cut off at the
                    // rendered width. With a column of 20 and a left margin of 69, 10 days gives
                    // 10*20 + 20 = 220. A span of 100 days overshoots a 1000-pixel view, so the
                    // width becomes 1000 - 69 + 20 = 951.
                    if (ruleLeftMargin + ruleWidthInDays * _scaleParent.CurrentScaleWidth > maxWidth)
                    {
                        width = maxWidth - ruleLeftMargin + _scaleParent.CurrentScaleWidth;
                    }
                    else
                    {
                        width = ruleWidthInDays * _scaleParent.CurrentScaleWidth + _scaleParent.CurrentScaleWidth;
                    }
                }
                else if (Type == WHRuleType.ONE_WEEK)
                {
                    // Seven columns plus 10 pixels, which is 150 at a column width of 20.
                    width = _scaleParent.CurrentScaleWidth * 7 + 10;
                }

                return width;
            }
        }

        [Bindable(true)]
        public ICommand ShowRuleCommand
        {
            // Created once, on first read; _canExecute is passed with its value at that moment,
            // which is always true here.
            get { return _showRuleCommand ?? (_showRuleCommand = new CommandHandler(() => ShowRule(false), _canExecute)); }
        }

        [Bindable(true)]
        public override DateTime StartDate
        {
            get { return startDate; }
            set { startDate = value; }
        }

        public TimeSpan StartTime { get; set; }

        [Bindable(true)]
        public string ToolTipText { get; set; }

        public override WHRuleType Type { get { return type; } set { type = value; } }

        public User User { get; set; }

        public string UserID { get { return _origRule.UserID; } }

        [Bindable(true)]
        public string UserName
        {
            get
            {
                string retVal = string.Empty;
                if (User != null)
                {
                    retVal = User.Name;
                }
                return retVal;
            }
        }
        /// <summary>
        /// Each item from GetRuleExtendedInfoFromRuleDefs becomes a presenter with its own EndDate
        /// and the given user. All of them share one scale model and one parent.
        /// </summary>
        public static WHRuleDefPresenter[] GetRuleModelsFromRuleDefs(User ruleUser, WHRuleDef[] userWHRules, IScaleModel scaleModel, IWHRuleModelParent ruleParent)
        {
            return GetRuleExtendedInfoFromRuleDefs(userWHRules)
                .Select(ruleinfo => new WHRuleDefPresenter(ruleinfo.Rule, scaleModel, ruleParent, ruleinfo.EndDate) { User = ruleUser})
                .ToArray();
        }

        public void CopyToUser(User user)
        {
            _parent.CopyRuleToUser(user, this);
        }

        public ValidationResponse DeleteRule()
        {
            // In edit mode nothing is deleted, and a ValidationResponse built with true is
            // returned.
            ValidationResponse retVal = new ValidationResponse(true);
            if (this.RuleOperationsEnabled)
            {
                retVal = _parent.DeleteRule(_origRule);
            }
            return retVal;
        }

        public void Dispose()
        {
            if (selectedRuleSubscription != null)
            {
                this.selectedRuleSubscription.Dispose();
                this.selectedRuleSubscription = null;
            }
        }

        public WHRuleDef GetDirtyWhRuleDef()
        {
            // Uses the original rule's calendar and user plus the current id, start date, type and
            // day definitions. EndDate, the times and the tooltip are not included.
            return new WHRuleDef(this.CalendarId, this.UserID, this.Id, this.StartDate, this.Type) { DaysDefinitions = this.DaysDefinitions };
        }

        public User[] GetUsers()
        {
            return _parent.GetUsers();
        }

        /// <summary>
        /// Resets only the day definitions; start date, type and end date keep any edits.
        /// </summary>
        public void GoToOriginalState()
        {
            dayDefinitions = GetAllDateDayDefinitions(_origRule.DaysDefinitions ?? new DayDefinition[] { });
        }

        public void ShowRule(bool turnEditModeOn)
        {
            if (this.RuleOperationsEnabled)
            {
                // Publishing to the shared stream is what updates IsSelected on this presenter and
                // its siblings, through the constructor's subscription.
                _parent.SelectedRule.OnNext(new RuleSelectInfo(this, turnEditModeOn));
            }
        }

        public override string ToString()
        {
            string retVal = string.Empty;
            switch (type)
            {
                case WHRuleType.YearGuarantee:
                    {
                        // END_DATE marks an open-ended rule, so only the start date is printed.
                        // The literal dots give day.month.year without leading zeros, whatever the
                        // culture.
                        if (this._endDate == WHRuleAbstract.END_DATE)
                        {
                            retVal = string.Format("Pravidlo od {0}.", this.startDate.ToString("d'.'M'.'yyyy"));
                        }
                        else
                        {
                            retVal = string.Format("Pravidlo od {0} do {1}.", this.startDate.ToString("d'.'M'.'yyyy"), this._endDate.ToString("d'.'M'.'yyyy"));
                        }
                        break;
                    }
                case WHRuleType.ONE_WEEK:
                    {
                        retVal = string.Format("Týdenní výjimka od {0} do {1}.", this.startDate.ToString("d'.'M'.'yyyy"), this._endDate.ToString("d'.'M'.'yyyy"));
                        break;
                    }
                case WHRuleType.ONE_DAY:
                    {
                        retVal = string.Format("Jednodenní výjimka na {0}.", this.startDate.ToString("d'.'M'.'yyyy"));
                        break;
                    }
            }
            // Types without a case give an empty string.
            return retVal;
        }

        internal void UpdateVisual()
        {
            // An empty property name tells WPF bindings that every property changed, so computed
            // values such as RuleMargin and RuleWidth are read again.
            this.OnPropertyChanged("");
        }

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
