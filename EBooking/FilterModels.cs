/*
 * Two view models feed a quick-filter bar. Each exposes five label texts made of a caption and an
 * item count, five duration totals shown as hours and minutes, and a visibility value, and reads
 * all of them on demand from an IQuickFiltersModelParent. Neither model caches anything, so every
 * getter calls back into the parent. Each constructor subscribes to the parent's PropertyChanged,
 * and the handler turns the parent's notifications into PropertyChanged events on the bound
 * properties so the view reads them again. Dispose removes that subscription and should be called
 * when the model is dropped, because until then the parent's event keeps the model reachable.
 */
using System;
using System.Windows;
using System.ComponentModel;

namespace EBooking
{
	#region EsSummaryFiltersModel

	/// <summary>
	/// Summary variant: its counts are requested with EsFilterTypeEnum values, while its duration
	/// totals still use FilterTypeEnum, so the parent must answer both kinds of query.
	/// </summary>
	public class EsSummaryFiltersModel : INotifyPropertyChanged, IQuickFilterModel, IDisposable
	{
		/// <summary>
		/// Source of every count, duration total and visibility value. It is set once in the
		/// constructor and used for the object's whole life, so it must not be null.
		/// </summary>
		private IQuickFiltersModelParent parent;

		public EsSummaryFiltersModel(IQuickFiltersModelParent parent)
		{
			this.parent = parent;
			// From here on the parent's event holds a reference to this model; without a matching
			// Dispose the model stays alive and keeps raising notifications for as long as the
			// parent lives.
			parent.PropertyChanged += new PropertyChangedEventHandler(parent_PropertyChanged);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[Bindable(true)]
		public bool Btn1Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn1Text
		{
			get
			{
                // Built fresh on each read, so the text is only as current as the last
                // notification the view reacted to; a count of 12 shows as the caption followed by
                // (12).
                return $"Vše({GetFilterCount(EsFilterTypeEnum.none)})";
            }
		}

        [Bindable(true)]
        public bool Btn2Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn2Text
		{
			get
			{
                return $"Potvrzené({GetFilterCount(EsFilterTypeEnum.accepted)})";
            }
		}

        [Bindable(true)]
        public bool Btn3Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn3Text
		{
			get
			{
                return $"Čekající({GetFilterCount(EsFilterTypeEnum.requested)})";
            }
		}

        [Bindable(true)]
        public bool Btn4Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn4Text
		{
			get
			{
                return $"Zamítnuté({GetFilterCount(EsFilterTypeEnum.cancelled)})";
            }
		}

        [Bindable(true)]
        public bool Btn5Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn5Text
		{
			get
			{
                return $"Chyba({GetFilterCount(EsFilterTypeEnum.orphaned)})";
            }
		}

		[Bindable(true)]
		public string BtnDur1Text
		{
			get
			{
				// The sum is in minutes. TotalHours is used instead of Hours so totals longer than
				// a day do not wrap: 1505 minutes give 25 whole hours and 5 minutes, printed as
				// 25:05, and {1:00} pads single-digit minutes.
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.None));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur2Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.OK));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur3Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.AbsenceExcused));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur4Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.Absence));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur5Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.Deleted));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

        [Bindable(true)]
        public Visibility DurationSumVisibility
        {
			// Read straight from the parent; the view learns of changes only through the
			// DurationSumVisibility case in the parent handler.
			get { return parent.DurationSumVisibility; }
        }

		public void Dispose()
		{
			// A new delegate for the same target and method compares equal, so this removes the
			// handler added in the constructor; a second call does nothing.
			parent.PropertyChanged -= new PropertyChangedEventHandler(parent_PropertyChanged);
		}

        protected void OnPropertyChanged(string name)
        {
            // Copying the delegate first means a subscriber removed between the null check and the
            // call cannot cause an invocation on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

		private int GetFilterCount(EsFilterTypeEnum type)
		{
            return parent.GetFilterCount(type);
		}

		private int GetFilterDurationSum(FilterTypeEnum type)
		{
			return parent.GetFilterDurationSum(type);
		}

		private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// ItemsListChanged is a signal name rather than a property of this class. When the
				// parent's items change, every count and duration text is announced as changed, so
				// bindings call the getters again and recompute from the parent.
				case "ItemsListChanged":
					{
						this.OnPropertyChanged("TitleFiltersText");
						this.OnPropertyChanged("Btn1Text");
						this.OnPropertyChanged("Btn2Text");
						this.OnPropertyChanged("Btn3Text");
						this.OnPropertyChanged("Btn4Text");
						this.OnPropertyChanged("Btn5Text");
						this.OnPropertyChanged("BtnDur1Text");
						this.OnPropertyChanged("BtnDur2Text");
						this.OnPropertyChanged("BtnDur3Text");
						this.OnPropertyChanged("BtnDur4Text");
						this.OnPropertyChanged("BtnDur5Text");
					}
					break;
				// Forwarded under the same name so bindings to this model's own
				// DurationSumVisibility pick up the parent's new value. Any other property name is
				// ignored.
				case "DurationSumVisibility":
					{
						this.OnPropertyChanged("DurationSumVisibility");
					}
					break;
			}
		}
	}
	#endregion //EsSummaryFilters

	#region PresenceFiltersModel

	/// <summary>
	/// Presence variant: unlike the summary model, both its counts and its duration totals are
	/// keyed by FilterTypeEnum, with the same five filters in the same button order for each pair
	/// of texts.
	/// </summary>
	public class PresenceFiltersModel : INotifyPropertyChanged, IQuickFilterModel, IDisposable
	{
		private IQuickFiltersModelParent parent;

		private bool _allChecked = false;
		private bool _allToogleBtnChecked = false;
		private bool _historyChecked = false;
		private bool _SMSChecked = false;

		public PresenceFiltersModel(IQuickFiltersModelParent parent)
		{
			this.parent = parent;
			parent.PropertyChanged += new PropertyChangedEventHandler(parent_PropertyChanged);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		[Bindable(true)]
		public bool Btn1Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn1Text
		{
			get
			{
				// Same pattern as the summary labels: a caption plus the parent's count in
				// parentheses, recomputed on every read.
				return string.Format("Vše({0})", GetFilterCount(FilterTypeEnum.None));
			}
		}

		[Bindable(true)]
		public bool Btn2Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn2Text
		{
			get
			{
				return string.Format("Ok({0})", GetFilterCount(FilterTypeEnum.OK));
			}
		}

		[Bindable(true)]
		public bool Btn3Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn3Text
		{
			get
			{
				return string.Format("Omluvené({0})", GetFilterCount(FilterTypeEnum.AbsenceExcused));
			}
		}

		[Bindable(true)]
		public bool Btn4Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn4Text
		{
			get
			{
				return string.Format("Nepřišel({0})", GetFilterCount(FilterTypeEnum.Absence));
			}
		}

		[Bindable(true)]
		public bool Btn5Checked
		{ get { return false; } set { } }

		[Bindable(true)]
		public string Btn5Text
		{
			get
			{
				return string.Format("Smazáno({0})", GetFilterCount(FilterTypeEnum.Deleted));
			}
		}

		[Bindable(true)]
		public string BtnDur1Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.None));
				// Formatted as hours:minutes from the minute total, so 59 minutes read 0:59 and 60
				// read 1:00.
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur2Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.OK));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur3Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.AbsenceExcused));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur4Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.Absence));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public string BtnDur5Text
		{
			get
			{
				TimeSpan ts = TimeSpan.FromMinutes(GetFilterDurationSum(FilterTypeEnum.Deleted));
				return string.Format("{0}:{1:00}", (int)ts.TotalHours, ts.Minutes);
			}
		}

		[Bindable(true)]
		public Visibility DurationSumVisibility
		{
			get { return parent.DurationSumVisibility; }
		}

		public void Dispose()
		{
			// Pairs with the subscription made in the constructor; after this the model no longer
			// reacts to the parent.
			parent.PropertyChanged -= new PropertyChangedEventHandler(parent_PropertyChanged);
		}

		protected void OnPropertyChanged(string name)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		private int GetFilterCount(FilterTypeEnum type)
		{
			return this.parent.GetFilterCount(type);
		}

		private int GetFilterDurationSum(FilterTypeEnum type)
		{
			return this.parent.GetFilterDurationSum(type);
		}

		private void parent_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Same mapping as the summary model: a change to the parent's item list refreshes
				// all ten texts, and a visibility change is passed on by name.
				case "ItemsListChanged":
					{
						OnPropertyChanged("TitleFiltersText");
						OnPropertyChanged("Btn1Text");
						OnPropertyChanged("Btn2Text");
						OnPropertyChanged("Btn3Text");
						OnPropertyChanged("Btn4Text");
						OnPropertyChanged("Btn5Text");
						OnPropertyChanged("BtnDur1Text");
						OnPropertyChanged("BtnDur2Text");
						OnPropertyChanged("BtnDur3Text");
						OnPropertyChanged("BtnDur4Text");
						OnPropertyChanged("BtnDur5Text");
					}
					break;
				case "DurationSumVisibility":
					{
						OnPropertyChanged("DurationSumVisibility");
					}
					break;
			}
		}
	}
	#endregion //PresenceFilters
}
