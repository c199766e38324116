/*
 * Exposes the parent's selected activity or free-time block to WPF bindings as label, tooltip,
 * colour, border, width and visibility values. Every value is computed on read from the parent's
 * state and its MainWindowLayout. The constructor subscribes to the parent's PropertyChanged; when
 * the parent reports ActiveActivity or MainWindowLayout, it raises change notifications for every
 * dependent property so bindings read the getters again. Selection flows the other way:
 * SetActiveActivity and SetActiveFreeTimeBlock write ids back to the parent, and the two move
 * commands call the parent's MoveToFreeActivityTime. Dispose must be called to detach from the
 * parent.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Threading;
using cz.valvivex.com.EBooking;
using System.Windows.Controls;

namespace EBooking
{
    public class ActiveActivityModel : INotifyPropertyChanged, IDisposable
    {
        #region declarations

        /// <summary>
        /// Trace switch named after the lower-cased class name. The default value "1" leaves it
        /// enabled unless the application configuration turns it off. While it is on, every
        /// forwarded notification and both ends of Dispose write a trace line.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(ActiveActivityModel).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(ActiveActivityModel).ToString(), "1");

        /// <summary>
        /// Kept in a field so Dispose can remove the very same delegate instance from the parent. A
        /// freshly written lambda would not match, and the subscription would stay.
        /// </summary>
        readonly PropertyChangedEventHandler propertyChangedHandler;
        IActiveActivityModelParent parent;

        /// <summary>
        /// Raised only through PopActivitySelection, and only when something has subscribed.
        /// </summary>
        public event Action PopActivitySelectionEvent;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Built lazily by the command getters and set back to null by Dispose.
        /// </summary>
        private ICommand _moveBack;
        private ICommand _moveForward;

        #endregion

        #region public properties

        #region activity detail edit

        [Bindable(true)]
        public string ActiveActivityLabel
        {
            get
            {
                // An activity takes precedence when the parent holds both an activity and a
                // free-time block. With neither, the label is an empty string.
                string actLabel = string.Empty;

                if (parent.ActiveActivity != null) {
                    actLabel = getActiveActivityLabel();
                    // Underscores are doubled so WPF access-key handling shows them literally
                    // instead of treating the next character as a mnemonic. In icon mode the cut
                    // to 3 characters happens after doubling, so "A_Bc" becomes "A__Bc" and then
                    // "A__".
                    actLabel = actLabel.Replace("_", "__");

                    if (IsIcon && actLabel.Length > 3) {
                        actLabel = actLabel.Substring(0, 3);
                    }
                } else if (parent.ActiveFreeTimeBlock != null) { // Free time block
                    // Free-time labels are not underscore-escaped.
                    actLabel = getActiveFreeTimeBlockLabel();

                    if (IsIcon && actLabel.Length > 3) {
                        // In icon mode, a multi-word label longer than 3 characters becomes its
                        // first word plus the first letter of the second, so "Free time" gives
                        // "Freet". A single-word label is kept whole however long it is.
                        string[] parts = actLabel.Split(new char[] {' '}, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length > 1) {
                            actLabel = parts[0] + parts[1].Substring(0, 1);
                        }
                    }
                }

                return actLabel;
            }
        }

        [Bindable(true)]
        public string ActiveActivityTooltip
        {
            get
            {
                string actLabel = string.Empty;

                // Same choice of source as ActiveActivityLabel, but the tooltip gets the full raw
                // text, with no underscore doubling and no icon shortening.
                if (parent.ActiveActivity != null) {
                    actLabel = getActiveActivityLabel();
                } else if (parent.ActiveFreeTimeBlock != null) { // Free time block
                    actLabel = getActiveFreeTimeBlockLabel();
                }

                return actLabel;
            }
        }

        [Bindable(true)]
        public Brush ActivityColor
        {
            get
            {
                SolidColorBrush resultBrush;

                // Colour is shown only in icon mode. In the full-size layouts, or with nothing
                // selected, null leaves the binding without a brush.
                if (!IsIcon || (parent.ActiveActivity == null && parent.ActiveFreeTimeBlock == null)) {
                    return null;
                }

                if (parent.ActiveActivity != null) {
                    // Maps each of the 30 AppointmentFace values to the brush of the same index in
                    // the shared calendar brush set. Any other value falls back to white.
                    var brushes = CalendarBrushes.GetCalendarBrushes();
                    switch (parent.ActiveActivity.Color) {
                        case AppointmentFace.Face0: resultBrush = brushes.AppointmentColor_0; break;
                        case AppointmentFace.Face1: resultBrush = brushes.AppointmentColor_1; break;
                        case AppointmentFace.Face2: resultBrush = brushes.AppointmentColor_2; break;
                        case AppointmentFace.Face3: resultBrush = brushes.AppointmentColor_3; break;
                        case AppointmentFace.Face4: resultBrush = brushes.AppointmentColor_4; break;
                        case AppointmentFace.Face5: resultBrush = brushes.AppointmentColor_5; break;
                        case AppointmentFace.Face6: resultBrush = brushes.AppointmentColor_6; break;
                        case AppointmentFace.Face7: resultBrush = brushes.AppointmentColor_7; break;
                        case AppointmentFace.Face8: resultBrush = brushes.AppointmentColor_8; break;
                        case AppointmentFace.Face9: resultBrush = brushes.AppointmentColor_9; break;
                        case AppointmentFace.Face10: resultBrush = brushes.AppointmentColor_10; break;
                        case AppointmentFace.Face11: resultBrush = brushes.AppointmentColor_11; break;
                        case AppointmentFace.Face12: resultBrush = brushes.AppointmentColor_12; break;
                        case AppointmentFace.Face13: resultBrush = brushes.AppointmentColor_13; break;
                        case AppointmentFace.Face14: resultBrush = brushes.AppointmentColor_14; break;
                        case AppointmentFace.Face15: resultBrush = brushes.AppointmentColor_15; break;
                        case AppointmentFace.Face16: resultBrush = brushes.AppointmentColor_16; break;
                        case AppointmentFace.Face17: resultBrush = brushes.AppointmentColor_17; break;
                        case AppointmentFace.Face18: resultBrush = brushes.AppointmentColor_18; break;
                        case AppointmentFace.Face19: resultBrush = brushes.AppointmentColor_19; break;
                        case AppointmentFace.Face20: resultBrush = brushes.AppointmentColor_20; break;
                        case AppointmentFace.Face21: resultBrush = brushes.AppointmentColor_21; break;
                        case AppointmentFace.Face22: resultBrush = brushes.AppointmentColor_22; break;
                        case AppointmentFace.Face23: resultBrush = brushes.AppointmentColor_23; break;
                        case AppointmentFace.Face24: resultBrush = brushes.AppointmentColor_24; break;
                        case AppointmentFace.Face25: resultBrush = brushes.AppointmentColor_25; break;
                        case AppointmentFace.Face26: resultBrush = brushes.AppointmentColor_26; break;
                        case AppointmentFace.Face27: resultBrush = brushes.AppointmentColor_27; break;
                        case AppointmentFace.Face28: resultBrush = brushes.AppointmentColor_28; break;
                        case AppointmentFace.Face29: resultBrush = brushes.AppointmentColor_29; break;
                        default: resultBrush = Brushes.White; break;
                    }
                } else if (parent.ActiveFreeTimeBlock != null) { // Free time block
                    // A free-time block always uses brush index 1.
                    resultBrush = CalendarBrushes.GetCalendarBrushes().AppointmentColor_1;
                } else {
                    resultBrush = null;
                }

                return resultBrush;
            }
        }

        /// <summary>
        /// Zobrazený text nadpisu čísnosti: cs="Vyhledání činností:" nebo "Činnost:"
        /// </summary>
        [Bindable(true)]
        public string ActivityTitleLabel
        {
            get
            {
                string lbl = "Vyhledání činností:";
                // Relies on the declaration order of MainWindowLayouts: every layout up to and
                // including L4 gets the second label, and later ones keep the first.
                if (parent.MainWindowLayout <= MainWindowModel.MainWindowLayouts.L4_FullLayoutWithoutCalendarSelect) {
                    lbl = "Činnost:";
                }

                return lbl;
            }
        }

        /// <summary>
        /// Hands out the parent object itself through the search interface, so search bindings talk
        /// to the parent directly.
        /// </summary>
        public IActivityTypesSearchModelParent ActivityTypesSearch
        {
            get
            {
                return parent;
            }
        }

        public int AnimationTime { get { return parent.AnimationTime; } }

        [Bindable(true)]
        public double BorderThickness
        {
            get
            {
                double borderWidth;

                // The border is 1 unit only in icon mode with something selected; every other case
                // gives 0.
                if (IsIcon) {
                    if (parent.ActiveActivity != null || parent.ActiveFreeTimeBlock != null) {
                        borderWidth = 1d;
                    } else {
                        borderWidth = 0d;
                    }
                } else {
                    borderWidth = 0d;
                }

                return borderWidth;
            }
        }

        [Bindable(true)]
        public System.Windows.Visibility CancelButtonStatus
        {
            get
            {
                var result = Visibility.Collapsed;
                // Visible whenever an activity or a free-time block is selected, whatever the
                // layout.
                if (parent.ActiveActivity != null || parent.ActiveFreeTimeBlock != null) {
                    result = Visibility.Visible;
                }
                return result;
            }
        }

        [Bindable(true)]
        public double ColumnWidth
        {
            get
            {
                double result;
                // Icon mode halves the column: 50 against 100.
                if (IsIcon) {
                    result = 50d;
                } else {
                    result = 100d;
                }
                return result;
            }
        }

        [Bindable(true)]
        public Visibility ControlVisible
        {
            get
            {
                var result = Visibility.Visible;
                // Only the L1 layout hides the control; every other layout shows it.
                if (parent.MainWindowLayout == MainWindowModel.MainWindowLayouts.L1_DisabledActivityAndCalendar) {
                    result = Visibility.Collapsed;
                }
                return result;
            }
        }

        [Bindable(true)]
        public bool IsBackgroundTooLight
        {
            get
            {
                bool result = false;

                // Derived from ActivityColor, so it is false whenever that is null, which happens
                // outside icon mode or with nothing selected.
                SolidColorBrush brush = this.ActivityColor as SolidColorBrush;

                if (brush != null) {
                    // Converts to System.Drawing.Color to use GetBrightness, the HSL lightness in
                    // the range 0 to 1. Anything above 0.5 counts as light; the white fallback,
                    // for example, gives 1.0 and so true.
                    System.Drawing.Color color = System.Drawing.Color.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
                    if (color.GetBrightness() > 0.5) {
                        result = true;
                    }
                }

                return result;
            }
        }

        [Bindable(true)]
        public bool IsIcon
        {
            get
            {
                bool result = true;

                // Icon mode is the default; only L1 and L5 use the full-size presentation.
                if (this.parent.MainWindowLayout == MainWindowModel.MainWindowLayouts.L1_DisabledActivityAndCalendar
                    || this.parent.MainWindowLayout == MainWindowModel.MainWindowLayouts.L5_FullLayout) {
                    result = false;
                }

                return result;
            }
        }

        [Bindable(true)]
        public ICommand MoveBackCommand
        {
            get
            {
                // Created on first read and reused afterwards. canExecute is fixed at true, so the
                // command never disables its button.
                if (_moveBack == null) {
                    _moveBack = new CommandHandler(() => { this.parent.MoveToFreeActivityTime(isMoveForward: false); }, canExecute: true);
                }
                return _moveBack;
            }
        }

        [Bindable(true)]
        public ICommand MoveForwardCommand
        {
            get
            {
                if (_moveForward == null) {
                    // Same lazy pattern as MoveBackCommand, but asks the parent to move forward
                    // instead of back.
                    _moveForward = new CommandHandler(() => { this.parent.MoveToFreeActivityTime(isMoveForward: true); }, canExecute: true);
                }
                return _moveForward;
            }
        }

        #endregion // activity edit

        #endregion // Public properties

        #region constructor

        /// <summary>
        /// Konstruktor.
        /// </summary>
        public ActiveActivityModel(IActiveActivityModelParent parent)
        {
            this.parent = parent;

            // Maps the two parent properties the getters depend on to the set of this model's
            // properties to refresh. Any other parent property name is ignored.
            propertyChangedHandler = (s, e) =>
                {
                    switch (e.PropertyName) {
                        case "ActiveActivity":
                            // The null check skips raising while no binding is attached. Each
                            // raise is preceded by a trace line of the form
                            // PROPERTYCHANGED|instance|timestamp|property|.
                            if (this.PropertyChanged != null) {
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActiveActivityLabel", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActiveActivityLabel"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActiveActivityTooltip", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActiveActivityTooltip"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActivityColor", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActivityColor"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsIcon", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("IsIcon"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsBackgroundTooLight", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("IsBackgroundTooLight"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "BorderThickness", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("BorderThickness"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "CancelButtonStatus", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("CancelButtonStatus"));
                            }
                            break;
                        // A layout change also refreshes ControlVisible, ColumnWidth and
                        // ActivityTitleLabel. These depend only on the layout, so the
                        // ActiveActivity case does not raise them.
                        case "MainWindowLayout":
                            if (this.PropertyChanged != null) {
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActiveActivityLabel", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActiveActivityLabel"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActiveActivityTooltip", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActiveActivityTooltip"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActivityColor", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActivityColor"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsIcon", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("IsIcon"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "IsBackgroundTooLight", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("IsBackgroundTooLight"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "BorderThickness", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("BorderThickness"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ControlVisible", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ControlVisible"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ColumnWidth", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ColumnWidth"));
                                Trace.WriteLineIf(ssIntf.Enabled, string.Format("PROPERTYCHANGED|{1}|{2}|{0}|{3}", "ActivityTitleLabel", this.ToString(), DateTime.Now.ToString("o"), ""));
                                this.PropertyChanged(this, new PropertyChangedEventArgs("ActivityTitleLabel"));
                            }
                            break;
                    }
                };
            // From here on, the parent's event holds a reference to this model until Dispose
            // removes the handler.
            this.parent.PropertyChanged += propertyChangedHandler;
            
        }

        #endregion

        #region methods

        public void Dispose()
        {
            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Dispose|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));

            // Without this, the parent would keep calling the handler of a disposed model and keep
            // it reachable.
            parent.PropertyChanged -= propertyChangedHandler;

            // With the fields cleared, a later read of either command property builds a new
            // command.
            _moveBack = null;
            _moveForward = null;

            Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|+Dispose|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
        }

        public void FocusCalendarControl()
        {
            parent.FocusCalendarControl();
        }

        public void SetActiveActivity(Activity act)
        {
            // Null is passed on as Guid.Empty. Label, colour and the other getters change only
            // once the parent raises its own notification.
            Guid newActiveActivityID = act == null ? Guid.Empty : act.ID;
            this.parent.ActiveActivityID = newActiveActivityID;
        }
        public void SetActiveFreeTimeBlock(FreeTimeBlock freeTimeBlock)
        {
            // Same mapping for free-time blocks: null becomes Guid.Empty.
            Guid newActiveFreeTimeBlockID = freeTimeBlock == null ? Guid.Empty : freeTimeBlock.ID;
            this.parent.ActiveFreeTimeBlockID = newActiveFreeTimeBlockID;
        }

        #endregion // methods

        internal void PopActivitySelection()
        {
            // Raises the event only when it has subscribers; with none, the call does nothing.
            if(PopActivitySelectionEvent != null)
            {
                PopActivitySelectionEvent();
            }
        }

        #region helper methods

        /// <summary>
        /// Získávám label pro aktuální aktivitu
        /// </summary>
        /// <returns></returns>
        private string getActiveActivityLabel()
        {
            string actLabel = string.Empty;

            if (parent.ActiveActivity != null) {
                // A null Label yields an empty string, so callers can use Replace, Length and
                // Split without null checks.
                actLabel = parent.ActiveActivity.Label == null ? string.Empty : parent.ActiveActivity.Label;
            }

            return actLabel;
        }

        /// <summary>
        /// Získávám label pro aktuální volné času
        /// </summary>
        /// <returns></returns>
        private string getActiveFreeTimeBlockLabel()
        {
            string actLabel = string.Empty;

            if (parent.ActiveFreeTimeBlock != null) {
                // Same null-to-empty rule for the free-time block label.
                actLabel = parent.ActiveFreeTimeBlock.Label == null ? string.Empty : parent.ActiveFreeTimeBlock.Label;
            }

            return actLabel;
        }

        #endregion // helper methods

    }
}
