/*
 * Derives calendar-area display state from a MainWindowModel: whether the calendar control is
 * shown, which hint text appears when no calendar is selected, and whether the
 * appointments-summary form is open. The constructor hooks PropertyChanged on the main model and
 * on its embedded-forms model and re-raises these derived properties when an input they read
 * changes. Each notification is also traced when the class's BooleanSwitch is enabled. The
 * embedded-forms subscription is made only if that model exists at construction time.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace EBooking
{
	public class CalendarBehaviourModel : INotifyPropertyChanged
	{
		#region Constructors

		public CalendarBehaviourModel(MainWindowModel model)
		{
			_model = model;
			
			if (_model != null)
			{
				_model.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
				{
					switch (e.PropertyName)
					{
						// Only these main-model properties trigger a refresh; when a getter below
						// starts reading another main-model property, its name must be added here.
						case nameof(_model.ActiveCalendars):
						case nameof(_model.PinnedCalendars):
						case nameof(_model.SelCalens):
						case nameof(_model.IsEsPanelOpen):
							OnPropertyChanged(nameof(IsCalendarControlVisible), true);
							OnPropertyChanged(nameof(EmptyCalendarText), true);
							break;
					}
				});

				if (this._model.EmbededFormsModel != null)
				{
					this._model.EmbededFormsModel.PropertyChanged += new PropertyChangedEventHandler((s, e) =>
					{
						if (e.PropertyName == nameof(this._model.EmbededFormsModel.CurrentModel))
						{
							OnPropertyChanged(nameof(IsCalendarControlVisible), true);
							OnPropertyChanged(nameof(EmptyCalendarText), true);
							OnPropertyChanged(nameof(IsAppointmentsSummaryFormOpen), true);
						}
					});	
				}
			}
		}

		#endregion

		#region Events

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion

		#region Properties

		[Bindable(true)]
		public string EmptyCalendarText
		{
			get
			{
				var text = string.Empty;

				// Text stays empty when any calendar is selected or an appointment is being edited
				// in an embedded form; otherwise the first applicable case wins, in order: patient
				// summary form, open eSERVICES panel, no active calendar, no pinned calendar. For
				// example, with nothing selected, the panel closed, two active calendars and none
				// pinned, the last message is returned.
				if (this._model.SelCalens.Count() == 0 && !this._model.IsAppointmentEditedInEmbededForm)
				{
					if (this._model.IsPatientSummaryEmbededForm)
					{
						var patientSummaryModel = this._model.EmbededFormsModel.CurrentModel as PatientSummaryEmbededModel;
						if (patientSummaryModel != null && patientSummaryModel.SelectedPatient == null)
						{
							text = "Zvolte pacienta v přehledu objednávek.";
						}
						else
						{
							text = "Ve zvoleném období nemá pacient žádné objednávky. Zvolte jiné časové období nebo kalendář.";
						}
					}
					else if (this._model.IsEsPanelOpen)
					{
						text = "Ve zvoleném období nejsou žádné objednávky z eSERVICES. Zvolte jiné časové období.";
					}
					else if (this._model.ActiveCalendars.Count() == 0)
					{
						text = "Nemáte žádný aktivní kalendář. Aktivujte si kalendáře v Nastaveních v sekci Kalendáře.";
					}
					else if (this._model.PinnedCalendars.Count() == 0)
					{
						text = "Nemáte zobrazený žádný kalendář. Zobrazte si kalendář v levém panelu aktivních kalendářů.";
					}
				}
				
				return text;
			}
		}

		[Bindable(true)]
		public bool IsAppointmentsSummaryFormOpen
		{
			get => this._model?.EmbededFormsModel?.CurrentModel is AppointmentsSummaryEmbededFormModel;
		}

		[Bindable(true)]
		public bool IsCalendarControlVisible
		{
			get
			{
				// An open appointments-summary form hides the calendar control regardless of how
				// many calendars are selected.
				if (this._model?.EmbededFormsModel?.CurrentModel is AppointmentsSummaryEmbededFormModel)
				{
					return false;
				}

				var visible = false;
				if (this._model != null && this._model.SelCalens.Count() > 0)
				{
					visible = true;
				}

				return visible;
			}
		}

		#endregion

		#region Methods

		private void OnPropertyChanged(string name, bool trace = true)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
			{
				if (trace) Trace.WriteLineIf(ssIntf.Enabled, $"PROPERTYCHANGED|{this.ToString()}|{DateTime.Now.ToString("o")}|{name}|");

				handler(this, new PropertyChangedEventArgs(name));
			}
		}

		#endregion

		private MainWindowModel _model;

		/// <summary>
		/// The switch is named after the class in lower case and defaults to "1", so tracing is on
		/// unless configuration sets it otherwise.
		/// </summary>
		private static BooleanSwitch ssIntf = new BooleanSwitch(typeof(CalendarBehaviourModel).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(CalendarBehaviourModel).ToString()}", "1");
	}
}
