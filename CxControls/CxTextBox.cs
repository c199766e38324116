/*
 * The validated input field: a label, an optional presenter (e.g. a check box or a colour swatch),
 * the text input and a picker button. Value is the typed value; Text is its text form. The
 * validator turns text into a value and back: an explicit Validator (an instance or the name of an
 * IoValidator class), else one chosen by ValueType or by the type of Value (bool, int, DateTime,
 * TimeSpan, Color, string, enum). Typing runs the validator's on-the-fly check; leaving the field
 * or Enter runs Validate() and raises IoFinished. The picker button raises IoShowPicker; when the
 * host does not subscribe it, the Picker (explicit, or chosen by type: list, date, time, colour) is
 * shown below the field and its value taken over.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace CxControls
{
    /// <summary>
    /// Every template part is optional: each reference is null-checked before use, so a template
    /// without a part just loses that feature.
    /// </summary>
    [TemplatePart(Name = "PART_Label", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_Presenter", Type = typeof(ContentControl))]
    [TemplatePart(Name = "PART_Input", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Picker", Type = typeof(Button))]
    public class CxTextBox : Control
    {
        /// <summary>
        /// Two-way by default; the change callback goes to the virtual OnValueChanged.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CxTextBox)d).OnValueChanged(d, e)));
        /// <summary>
        /// ValueType, Validator, Picker and Enum share OnIoChanged, which rewrites Text from the
        /// current Value with the validator now in effect.
        /// </summary>
        public static readonly DependencyProperty ValueTypeProperty = DependencyProperty.Register("ValueType", typeof(Type), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, OnIoChanged));
        public static readonly DependencyProperty DefaultProperty = DependencyProperty.Register("Default", typeof(object), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null));
        /// <summary>
        /// A Text change is only copied into the inner TextBox; turning text into Value happens in
        /// Validate and in the on-the-fly check.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(CxTextBox),
            new FrameworkPropertyMetadata("", (d, e) => ((CxTextBox)d).OnTextPropertyChanged((string)e.NewValue)));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(object), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty LabelAnchorProperty = DependencyProperty.Register("LabelAnchor", typeof(LabelAlignment), typeof(CxTextBox),
            new FrameworkPropertyMetadata(LabelAlignment.Left, (d, e) => ((CxTextBox)d).UpdateParts()));
        public static readonly DependencyProperty LabelBrushProperty = DependencyProperty.Register("LabelBrush", typeof(Brush), typeof(CxTextBox),
            new FrameworkPropertyMetadata(Brushes.Gray));
        public static readonly DependencyProperty LabelBrushHilightedProperty = DependencyProperty.Register("LabelBrushHilighted", typeof(Brush), typeof(CxTextBox),
            new FrameworkPropertyMetadata(Brushes.Black));
        public static readonly DependencyProperty IsHilightedLabelProperty = DependencyProperty.Register("IsHilightedLabel", typeof(bool), typeof(CxTextBox),
            new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsInputVisibleProperty = DependencyProperty.Register("IsInputVisible", typeof(bool), typeof(CxTextBox),
            new FrameworkPropertyMetadata(true, (d, e) => ((CxTextBox)d).UpdateParts()));
        public static readonly DependencyProperty HelpProperty = DependencyProperty.Register("Help", typeof(string), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, (d, e) => ((CxTextBox)d).UpdateParts()));
        public static readonly DependencyProperty HelpVisibleProperty = DependencyProperty.Register("HelpVisible", typeof(bool), typeof(CxTextBox),
            new FrameworkPropertyMetadata(true, (d, e) => ((CxTextBox)d).UpdateParts()));
        public static readonly DependencyProperty ValidatorProperty = DependencyProperty.Register("Validator", typeof(object), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, OnIoChanged));
        /// <summary>
        /// The old presenter is passed on so its ValueChanged handler can be removed.
        /// </summary>
        public static readonly DependencyProperty PresenterProperty = DependencyProperty.Register("Presenter", typeof(object), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, (d, e) => ((CxTextBox)d).OnPresenterChanged(e.OldValue as IoPresenter)));
        public static readonly DependencyProperty PickerProperty = DependencyProperty.Register("Picker", typeof(object), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, OnIoChanged));
        public static readonly DependencyProperty EnumProperty = DependencyProperty.Register("Enum", typeof(IoEnumList), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null, OnIoChanged));
        /// <summary>
        /// Nullable, so an unset value leaves the validator's own IsEnumOnly untouched; the getter
        /// reads null as false.
        /// </summary>
        public static readonly DependencyProperty IsEnumOnlyProperty = DependencyProperty.Register("IsEnumOnly", typeof(bool?), typeof(CxTextBox),
            new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty IsRequiredProperty = DependencyProperty.Register("IsRequired", typeof(bool), typeof(CxTextBox),
            new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Only SetError writes it, through this key.
        /// </summary>
        private static readonly DependencyPropertyKey IsErrorPropertyKey = DependencyProperty.RegisterReadOnly("IsError", typeof(bool), typeof(CxTextBox),
            new FrameworkPropertyMetadata(false));
        public static readonly DependencyProperty IsErrorProperty = IsErrorPropertyKey.DependencyProperty;

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CxTextBox));
        public static readonly RoutedEvent IoShowPickerEvent = EventManager.RegisterRoutedEvent("IoShowPicker", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CxTextBox));
        public static readonly RoutedEvent IoFinishedEvent = EventManager.RegisterRoutedEvent("IoFinished", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CxTextBox));

        /// <summary>
        /// The control itself is no tab stop, so tabbing lands in the inner input.
        /// </summary>
        static CxTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CxTextBox), new FrameworkPropertyMetadata(typeof(CxTextBox)));
            KeyboardNavigation.IsTabStopProperty.OverrideMetadata(typeof(CxTextBox), new FrameworkPropertyMetadata(false));
        }

        private ContentControl _label;
        private ContentControl _presenterHost;
        private TextBox _input;
        private Button _pickerButton;
        /// <summary>
        /// Last validation error; its Error text replaces the help as the input's tool tip.
        /// </summary>
        private IoError _error;
        /// <summary>
        /// True while code sets Text, so Input_TextChanged does not treat the change as typing.
        /// </summary>
        private bool _settingText;
        /// <summary>
        /// True while Value is set from converted text, so OnValueChanged leaves the typed text and
        /// the error state alone.
        /// </summary>
        private bool _valueFromText;
        /// <summary>
        /// Validator made by CreateValidator, reused while _autoValidatorFor still matches
        /// ValueKind.
        /// </summary>
        private IoValidator _autoValidator;
        private Type _autoValidatorFor;
        /// <summary>
        /// Type of the last non-null Value; a null Value leaves it unchanged.
        /// </summary>
        private Type _valueKind;
        /// <summary>
        /// Picker made from AutoPickerType, reused while its type still matches.
        /// </summary>
        private IoPicker _autoPicker;
        /// <summary>
        /// The one picker whose ValueChanged is subscribed; kept so the handler can move when the
        /// picker changes.
        /// </summary>
        private IoPicker _hookedPicker;
        /// <summary>
        /// Picker whose Icon is on the picker button, so the content is only replaced when the
        /// picker changes.
        /// </summary>
        private IoPicker _iconPicker;
        /// <summary>
        /// Count of handlers added through the IoShowPicker accessor.
        /// </summary>
        private int _showPickerSubscribers;

        #region properties

        [Category("Io")]
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>
        /// type of Value, chooses the validator and picker when they are not set
        /// </summary>
        [Category("Io"), TypeConverter(typeof(CxTextBoxValueTypeConverter))]
        public Type ValueType
        {
            get { return (Type)GetValue(ValueTypeProperty); }
            set { SetValue(ValueTypeProperty, value); }
        }

        /// <summary>
        /// value taken when the field is left empty
        /// </summary>
        [Category("Io")]
        public object Default
        {
            get { return GetValue(DefaultProperty); }
            set { SetValue(DefaultProperty, value); }
        }

        [Category("Io")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        [Category("Label")]
        public object Label
        {
            get { return GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); }
        }

        [Category("Label")]
        public LabelAlignment LabelAnchor
        {
            get { return (LabelAlignment)GetValue(LabelAnchorProperty); }
            set { SetValue(LabelAnchorProperty, value); }
        }

        [Category("Label")]
        public Brush LabelBrush
        {
            get { return (Brush)GetValue(LabelBrushProperty); }
            set { SetValue(LabelBrushProperty, value); }
        }

        public Brush LabelBrushHilighted
        {
            get { return (Brush)GetValue(LabelBrushHilightedProperty); }
            set { SetValue(LabelBrushHilightedProperty, value); }
        }

        [Category("Label")]
        public bool IsHilightedLabel
        {
            get { return (bool)GetValue(IsHilightedLabelProperty); }
            set { SetValue(IsHilightedLabelProperty, value); }
        }

        [Category("Io")]
        public bool IsInputVisible
        {
            get { return (bool)GetValue(IsInputVisibleProperty); }
            set { SetValue(IsInputVisibleProperty, value); }
        }

        /// <summary>
        /// help shown as the field's tool tip; the validator's help when not set
        /// </summary>
        [Category("Io")]
        public string Help
        {
            get { return (string)GetValue(HelpProperty); }
            set { SetValue(HelpProperty, value); }
        }

        [Category("Io")]
        public bool HelpVisible
        {
            get { return (bool)GetValue(HelpVisibleProperty); }
            set { SetValue(HelpVisibleProperty, value); }
        }

        /// <summary>
        /// IoValidator instance or class name; reads give the validator in use
        /// </summary>
        [Category("Io")]
        public object Validator
        {
            // A class name is turned into an instance on the first read, and when none is set the
            // auto validator for ValueKind comes back, so a read never returns null.
            get { return CurrentValidator; }
            set { SetValue(ValidatorProperty, value); }
        }

        /// <summary>
        /// IoPresenter instance or class name
        /// </summary>
        [Category("Io")]
        public object Presenter
        {
            // A stored class name is created once and written back as the instance.
            get { return Resolve<IoPresenter>(PresenterProperty); }
            set { SetValue(PresenterProperty, value); }
        }

        /// <summary>
        /// IoPicker instance or class name; reads give the picker in use (null when there is none)
        /// </summary>
        [Category("Io"), TypeConverter(typeof(IoPickerTypeConverter))]
        public object Picker
        {
            get { return CurrentPicker; }
            set { SetValue(PickerProperty, value); }
        }

        /// <summary>
        /// list of allowed/offered values (value + text)
        /// </summary>
        [Category("Io")]
        public IoEnumList Enum
        {
            get { return (IoEnumList)GetValue(EnumProperty); }
            set { SetValue(EnumProperty, value); }
        }

        [Category("Io")]
        public bool IsEnumOnly
        {
            // An unset value reads as false.
            get { return ((bool?)GetValue(IsEnumOnlyProperty)) == true; }
            set { SetValue(IsEnumOnlyProperty, value); }
        }

        [Category("Io")]
        public bool IsRequired
        {
            get { return (bool)GetValue(IsRequiredProperty); }
            set { SetValue(IsRequiredProperty, value); }
        }

        /// <summary>
        /// the last check of the text failed
        /// </summary>
        [Browsable(false)]
        public bool IsError
        {
            get { return (bool)GetValue(IsErrorProperty); }
        }

        #endregion

        #region events

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// the picker was asked for; a subscribed host shows its own picker instead of the built-in one
        /// </summary>
        public event RoutedEventHandler IoShowPicker
        {
            // Each add or remove also updates the picker button, which shows whenever a host is
            // subscribed.
            add { AddHandler(IoShowPickerEvent, value); _showPickerSubscribers++; UpdateParts(); }
            remove { RemoveHandler(IoShowPickerEvent, value); _showPickerSubscribers--; UpdateParts(); }
        }

        /// <summary>
        /// input finished (field left or Enter) and validated
        /// </summary>
        public event RoutedEventHandler IoFinished
        {
            add { AddHandler(IoFinishedEvent, value); }
            remove { RemoveHandler(IoFinishedEvent, value); }
        }

        /// <summary>
        /// Forwards the bubbling TextChanged of the inner TextBox.
        /// </summary>
        public event TextChangedEventHandler TextChanged
        {
            add { AddHandler(TextBoxBase.TextChangedEvent, value); }
            remove { RemoveHandler(TextBoxBase.TextChangedEvent, value); }
        }

        #endregion

        /// <summary>
        /// converts the text to the value; returns the error (also kept in IsError) or null when valid
        /// </summary>
        public IoError Validate()
        {
            // Flow: an unchanged text is accepted as is; otherwise the text becomes Default or the
            // converted value, Value is set without rewriting the text, and the text is then
            // rewritten in the validator's form.
            IoValidator v = CurrentValidator;
            string text = Text ?? "";
            // an untouched text of a set value needs no new conversion (keeps e.g. the time of a date value)
            if (Value != null && text != "" && text == v.ConvertToText(Value))
            {
                SetError(null);
                return null;
            }
            // The validator reports a bad text by returning an IoError rather than throwing; an
            // empty text with a Default set skips conversion and takes the Default.
            object res = text == "" && Default != null ? Default : v.ConvertToValue(text);
            if (res is IoError)
            {
                SetError((IoError)res);
                return (IoError)res;
            }
            SetError(null);
            // Set under _valueFromText so OnValueChanged does not rewrite the text; the next line
            // normalises it from the stored Value instead.
            SetValueFromText(res);
            SetTextSilently(v.ConvertToText(Value));
            return null;
        }

        /// <summary>
        /// runs the validator's on-the-fly check on the current text, as typing does
        /// </summary>
        public void ForceOnFlyTextCheck()
        {
            string text = Text ?? "";
            // The validator may rewrite the text through ref and returns an IoError, a value to
            // take over, or null when there is nothing to take over yet.
            object res = CurrentValidator.ConvertTextOnTheFly(ref text, Value);
            if (text != Text)
            {
                SetTextSilently(text);
                // Moves the caret to the end of the rewritten text so typing continues after it.
                if (_input != null) _input.CaretIndex = text.Length;
            }
            if (res is IoError)
                SetError((IoError)res);
            else if (res != null)
            {
                // An error leaves Value as it was; only a real converted value is taken over,
                // without rewriting the text.
                SetError(null);
                SetValueFromText(res);
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Detach from the previous template's parts so a re-applied template leaves no
            // duplicate handlers.
            if (_input != null)
            {
                _input.TextChanged -= Input_TextChanged;
                _input.LostKeyboardFocus -= Input_LostKeyboardFocus;
                _input.PreviewKeyDown -= Input_PreviewKeyDown;
            }
            if (_pickerButton != null) _pickerButton.Click -= PickerButton_Click;
            _label = GetTemplateChild("PART_Label") as ContentControl;
            _presenterHost = GetTemplateChild("PART_Presenter") as ContentControl;
            _input = GetTemplateChild("PART_Input") as TextBox;
            _pickerButton = GetTemplateChild("PART_Picker") as Button;
            if (_input != null)
            {
                // Copied before the handlers are attached, so the first copy does not run the
                // on-the-fly check.
                _input.Text = Text;
                _input.TextChanged += Input_TextChanged;
                _input.LostKeyboardFocus += Input_LostKeyboardFocus;
                _input.PreviewKeyDown += Input_PreviewKeyDown;
            }
            if (_pickerButton != null) _pickerButton.Click += PickerButton_Click;
            // Null because no presenter needs unhooking; this places the current presenter into
            // the new host.
            OnPresenterChanged(null);
            UpdateParts();
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            base.OnGotFocus(e);
            // Focus given to the control itself moves on to the visible inner input.
            if (e.OriginalSource == this && _input != null && _input.IsVisible) _input.Focus();
        }

        /// <summary>
        /// Value changed: new text, presenter, ValueChanged event
        /// </summary>
        protected virtual void OnValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // A null Value keeps the last kind, so the auto validator and picker stay the same.
            if (e.NewValue != null) _valueKind = e.NewValue.GetType();
            // Only values set from outside clear the error and rewrite the text; values from the
            // field's own conversion leave the typed text.
            if (!_valueFromText)
            {
                SetError(null);
                SetTextSilently(CurrentValidator.ConvertToText(e.NewValue));
            }
            IoPresenter pres = Presenter as IoPresenter;
            // The presenter's own ValueChanged compares with Value, so this sync does not loop
            // back.
            if (pres != null) pres.Value = e.NewValue;
            UpdateParts();
            // Raised on every change, whether it came from outside, typing, a picker or the
            // presenter.
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        }

        #region validator, presenter, picker

        // type of the values of the field: ValueType, else the type of the last non-null Value
        private Type ValueKind
        {
            get { return ValueType ?? _valueKind; }
        }

        private IoValidator CurrentValidator
        {
            get
            {
                // An explicit validator wins; the auto one is only used when none is set.
                IoValidator v = Resolve<IoValidator>(ValidatorProperty);
                if (v == null)
                {
                    Type t = ValueKind;
                    // Rebuilt only when the kind changed, e.g. Value going from null to a DateTime
                    // replaces the text validator with the date validator.
                    if (_autoValidator == null || _autoValidatorFor != t)
                    {
                        _autoValidator = CreateValidator(t);
                        _autoValidatorFor = t;
                    }
                    v = _autoValidator;
                }
                // These settings are pushed onto the validator on every read; IsRequired is only
                // written when true, so false leaves the validator's own setting.
                if (Enum != null) v.EnumList = Enum;
                bool? enumOnly = (bool?)GetValue(IsEnumOnlyProperty);
                if (enumOnly != null) v.IsEnumOnly = enumOnly.Value;
                if (IsRequired) v.IsRequired = true;
                return v;
            }
        }

        private static IoValidator CreateValidator(Type t)
        {
            if (t == typeof(bool)) return new IoValidator_Bool();
            if (t == typeof(int)) return new IoValidator_Integer();
            if (t == typeof(DateTime)) return new IoValidator_Date();
            if (t == typeof(TimeSpan)) return new IoValidator_Time();
            if (t == typeof(Color)) return new IoValidator_Color();
            // Enum types get the generic enum validator closed over that type, e.g. DayOfWeek
            // gives IoValidator_Enum<DayOfWeek>.
            if (t != null && t.IsEnum) return (IoValidator)Activator.CreateInstance(typeof(IoValidator_Enum<>).MakeGenericType(t));
            // The System.Enum type itself, as given through ValueType, gets the non-generic enum
            // validator.
            if (t == typeof(System.Enum)) return new IoValidator_Enum();
            if (t == null || t == typeof(string)) return new IoValidator_Text();
            return new IoValidator(); // other objects: their ToString, or the text of their Enum item
        }

        private IoPicker CurrentPicker
        {
            get
            {
                IoPicker p = Resolve<IoPicker>(PickerProperty);
                if (p == null)
                {
                    Type pt = AutoPickerType();
                    // Value kinds without a picker give null, and the button stays hidden.
                    if (pt == null) p = null;
                    else if (_autoPicker != null && _autoPicker.GetType() == pt) p = _autoPicker;
                    else p = _autoPicker = (IoPicker)Activator.CreateInstance(pt);
                }
                // Moves the ValueChanged subscription to whichever picker is current, so only that
                // picker feeds Value through this handler.
                if (p != _hookedPicker)
                {
                    if (_hookedPicker != null) _hookedPicker.ValueChanged -= Picker_ValueChanged;
                    if (p != null) p.ValueChanged += Picker_ValueChanged;
                    _hookedPicker = p;
                }
                return p;
            }
        }

        // picker chosen by the kind of value when none is set
        private Type AutoPickerType()
        {
            // Any explicit picker, even a class name not yet resolved, turns the auto picker off.
            if (GetValue(PickerProperty) != null) return null;
            // An Enum list wins over the value type, so even a string field gets the list picker.
            if (Enum != null) return typeof(IoPicker_Enum);
            Type t = ValueKind;
            if (t == typeof(DateTime)) return typeof(IoPicker_Calendar);
            if (t == typeof(TimeSpan)) return typeof(IoPicker_TimeSpan);
            if (t == typeof(Color)) return typeof(IoPicker_Color);
            if (t != null && (t.IsEnum || t == typeof(System.Enum))) return typeof(IoPicker_Enum);
            return null;
        }

        // instance kept in the property, or created once from a class name
        private T Resolve<T>(DependencyProperty dp) where T : class
        {
            object o = GetValue(dp);
            string name = o as string;
            // A non-string value is returned as the instance, or null when it is not of type T.
            if (name == null) return o as T;
            T inst = IoXxxxTypeConverter<T>.CreateObject(name);
            // Written back so later reads reuse this instance; the property's change callback runs
            // again with the instance.
            SetValue(dp, inst);
            return inst;
        }

        private static void OnIoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            CxTextBox tb = (CxTextBox)d;
            // Text typed but not yet validated is replaced by the text of the current Value.
            tb.SetTextSilently(tb.CurrentValidator.ConvertToText(tb.Value));
            tb.UpdateParts();
        }

        private void OnPresenterChanged(IoPresenter old)
        {
            if (old != null) old.ValueChanged -= Presenter_ValueChanged;
            // Without a template host only the unhooking happens; OnApplyTemplate calls this again
            // once the host exists.
            if (_presenterHost == null) return;
            IoPresenter pres = Presenter as IoPresenter;
            if (pres != null)
            {
                // Remove before add, so repeated calls never subscribe the same presenter twice.
                pres.ValueChanged -= Presenter_ValueChanged;
                pres.ValueChanged += Presenter_ValueChanged;
                pres.Value = Value;
            }
            _presenterHost.Content = pres;
            _presenterHost.Visibility = pres != null ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Presenter_ValueChanged(object sender, object value)
        {
            // Presenter values are taken as they are, null included.
            if (!object.Equals(value, Value)) Value = value;
        }

        private void Picker_ValueChanged(object sender, object value)
        {
            // A null from the picker is ignored, so Value is never cleared this way.
            if (value != null && !object.Equals(value, Value)) Value = value;
        }

        private void ShowPicker()
        {
            RoutedEventArgs args = new RoutedEventArgs(IoShowPickerEvent, this);
            RaiseEvent(args);
            // A host that handles the event, or any subscriber at all, replaces the built-in
            // picker.
            if (args.Handled || _showPickerSubscribers > 0) return;
            IoPicker picker = CurrentPicker;
            if (picker == null) return;
            // The list picker gets the field's Enum list, else the validator's list.
            if (picker is IoPicker_Enum) ((IoPicker_Enum)picker).EnumList = Enum ?? CurrentValidator.EnumList;
            picker.Init(Value);
            // Shown below the field; a null result leaves Value unchanged.
            object res = picker._ShowAsDialogPicker(this);
            if (res != null) Value = res;
            if (_input != null && _input.IsVisible) _input.Focus();
        }

        #endregion

        #region text input

        private void SetTextSilently(string text)
        {
            _settingText = true;
            // Null is stored as an empty string; finally clears the flag even if a change callback
            // throws.
            try { Text = text ?? ""; }
            finally { _settingText = false; }
        }

        private void SetValueFromText(object value)
        {
            _valueFromText = true;
            try { Value = value; }
            finally { _valueFromText = false; }
        }

        private void SetError(IoError err)
        {
            _error = err;
            SetValue(IsErrorPropertyKey, err != null);
            UpdateParts();
        }

        private void OnTextPropertyChanged(string text)
        {
            if (_input != null && _input.Text != text) _input.Text = text;
        }

        private void Input_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (Text != _input.Text)
            {
                // The previous flag is restored rather than cleared, so a change that started in
                // code stays silent to the end.
                bool setting = _settingText;
                _settingText = true;
                try { Text = _input.Text; }
                finally { _settingText = setting; }
            }
            // typed by the user: on-the-fly check
            if (!_settingText && _input.IsKeyboardFocusWithin) ForceOnFlyTextCheck();
        }

        /// <summary>
        /// Leaving the field validates and raises IoFinished whatever Validate returns.
        /// </summary>
        private void Input_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            Validate();
            RaiseEvent(new RoutedEventArgs(IoFinishedEvent, this));
        }

        private void Input_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                Validate();
                RaiseEvent(new RoutedEventArgs(IoFinishedEvent, this));
            }
            else if (e.Key == Key.F4 || (e.SystemKey == Key.Down && Keyboard.Modifiers == ModifierKeys.Alt))
            {
                // Handled so the inner TextBox does not act on the key as well.
                e.Handled = true;
                ShowPicker();
            }
        }

        private void PickerButton_Click(object sender, RoutedEventArgs e)
        {
            ShowPicker();
        }

        // label place, input/picker visibility, help or error tool tip
        private void UpdateParts()
        {
            // With TextArea the label goes into column 2 of the template grid, otherwise into
            // column 0.
            if (_label != null) Grid.SetColumn(_label, LabelAnchor == LabelAlignment.TextArea ? 2 : 0);
            if (_input != null)
            {
                _input.Visibility = IsInputVisible ? Visibility.Visible : Visibility.Collapsed;
                string help = HelpVisible ? (Help ?? CurrentValidator.Help) : null;
                // A current error takes precedence over the help text.
                _input.ToolTip = _error != null ? _error.Error : help;
            }
            if (_pickerButton != null)
            {
                // The button needs a visible input and a picker source: a subscribed host, an
                // explicit picker or an auto picker type.
                bool has = IsInputVisible && (_showPickerSubscribers > 0 || GetValue(PickerProperty) != null || AutoPickerType() != null);
                _pickerButton.Visibility = has ? Visibility.Visible : Visibility.Collapsed;
                IoPicker p = has ? CurrentPicker : null;
                if (has && (_pickerButton.Content == null || p != _iconPicker))
                {
                    _iconPicker = p;
                    // With only a subscribed host there is no picker, so the button shows an
                    // ellipsis instead of an icon.
                    _pickerButton.Content = p != null ? (object)p.Icon : "…";
                }
            }
        }

        #endregion
    }
}
