/*
 * Implements a templated message box whose dependency properties hold the caption, subject, body,
 * icon and button list. OnApplyTemplate looks up the named parts of the control template and hands
 * them to CheckComponentVisibility, which hides the parts that are empty and fills the button
 * panel. A button click, Enter or Escape all end in a call to _QuitMyWnd; a click also records the
 * chosen button in Result. CxMessageIcons supplies ready-made images for MessageIcon.
 */
using CxLibrary;

using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows;
namespace CxControls
{
    [ContentProperty("Body")]
    public class CxMessageBox : Control
    {
		/// <summary>
		/// Body takes any object; Button_Click looks at the content of the BODY template part and
		/// treats a StackPanel there specially.
		/// </summary>
		public static readonly DependencyProperty BodyProperty = DependencyProperty.Register(
		"Body", typeof(object), typeof(CxMessageBox), new FrameworkPropertyMetadata(null,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnBodyChanged)));

		public static readonly DependencyProperty ButtonAreaAlignmentProperty = DependencyProperty.Register(
		"ButtonAreaAlignment", typeof(HorizontalAlignment), typeof(CxMessageBox), new FrameworkPropertyMetadata(HorizontalAlignment.Left,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnButtonAreaAlignmentChanged)));

		public static readonly DependencyProperty ButtonAreaBackgProperty = DependencyProperty.Register(
		"ButtonAreaBackg", typeof(System.Windows.Media.Brush), typeof(CxMessageBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnButtonAreaBackgChanged)));

		/// <summary>
		/// The default is one empty array, shared as the metadata default by every instance, so a
		/// box with no buttons set still shows an empty button area. OnButtonsChanged runs whenever
		/// a new collection is assigned.
		/// </summary>
		public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register(
		"Buttons", typeof(IEnumerable<CxButton>), typeof(CxMessageBox), new FrameworkPropertyMetadata(new CxButton[] { }, 
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnButtonsChanged)));

		public static readonly DependencyProperty CaptionBackgProperty = DependencyProperty.Register(
		"CaptionBackg", typeof(System.Windows.Media.Brush), typeof(CxMessageBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Transparent,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionBackgChanged)));

		public static readonly DependencyProperty CaptionFontFamilyProperty = DependencyProperty.Register(
		"CaptionFontFamily", typeof(System.Windows.Media.FontFamily), typeof(CxMessageBox), new FrameworkPropertyMetadata(new FontFamily(),
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionFontFamilyChanged)));

		public static readonly DependencyProperty CaptionFontSizeProperty = DependencyProperty.Register(
		"CaptionFontSize", typeof(double), typeof(CxMessageBox), new FrameworkPropertyMetadata(18.0,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionFontSizeChanged)));

		public static readonly DependencyProperty CaptionFontStyleProperty = DependencyProperty.Register(
		"CaptionFontStyle", typeof(System.Windows.FontStyle), typeof(CxMessageBox), new FrameworkPropertyMetadata(default(FontStyle),
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionFontStyleChanged)));

		public static readonly DependencyProperty CaptionFontWeightProperty = DependencyProperty.Register(
		"CaptionFontWeight", typeof(System.Windows.FontWeight), typeof(CxMessageBox), new FrameworkPropertyMetadata(FontWeights.Bold,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionFontWeightChanged)));

		public static readonly DependencyProperty CaptionForegProperty = DependencyProperty.Register(
		"CaptionForeg", typeof(System.Windows.Media.Brush), typeof(CxMessageBox), new FrameworkPropertyMetadata(System.Windows.Media.Brushes.Black,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionForegChanged)));

		/// <summary>
		/// Caption and Subject default to empty text, which keeps their parts collapsed unless a
		/// value is present when the template is applied.
		/// </summary>
		public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register(
		"Caption", typeof(string), typeof(CxMessageBox), new FrameworkPropertyMetadata("",
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionChanged)));

		public static readonly DependencyProperty CaptionTextAlignmentProperty = DependencyProperty.Register(
		"CaptionTextAlignment", typeof(System.Windows.TextAlignment), typeof(CxMessageBox), new FrameworkPropertyMetadata(TextAlignment.Left,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnCaptionTextAlignmentChanged)));

		public static readonly DependencyProperty MessageIconProperty = DependencyProperty.Register(
		"MessageIcon", typeof(System.Windows.Media.ImageSource), typeof(CxMessageBox), new FrameworkPropertyMetadata(null,
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnMessageIconChanged)));

		public static readonly DependencyProperty SubjectProperty = DependencyProperty.Register(
		"Subject", typeof(string), typeof(CxMessageBox), new FrameworkPropertyMetadata("",
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnSubjectChanged)));

		/// <summary>
		/// OnTextAlignmentChanged turns this value into the horizontal alignment of the BODY part.
		/// </summary>
		public static readonly DependencyProperty TextAlignmentProperty = DependencyProperty.Register(
		"TextAlignment", typeof(System.Windows.TextAlignment), typeof(CxMessageBox), new FrameworkPropertyMetadata(TextAlignment.Left,

		new PropertyChangedCallback(OnTextAlignmentChanged)));

		public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
		"Text", typeof(string), typeof(CxMessageBox), new FrameworkPropertyMetadata("",
		FrameworkPropertyMetadataOptions.AffectsRender,
		new PropertyChangedCallback(OnTextChanged)));

		/// <summary>
		/// Uses the tunnelling preview event so the box sees Enter and Escape before a focused
		/// child, such as a button, can handle them. Escape always calls _QuitMyWnd without a
		/// button. Enter picks OK unless Cancel has focus, and picks Cancel when it does. With no
		/// OK button and Cancel unfocused, Enter stays unhandled and passes on.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			base.OnPreviewKeyDown(e);
			if (e.Key == Key.Escape)
			{
				this._QuitMyWnd();
				e.Handled = true;
			}
			if (e.Key == Key.Enter)
			{
				// A null Buttons counts as an empty collection; only the first button of each
				// SysName counts.
				var okBtn = (Buttons ?? Enumerable.Empty<CxButton>()).Where(btn => btn.SysName == CxButtons.OK).FirstOrDefault();
				var escBtn = (Buttons ?? Enumerable.Empty<CxButton>()).Where(btn => btn.SysName == CxButtons.Cancel).FirstOrDefault();
				if (okBtn != null)
				{
					// Example: with OK and Cancel present and focus on Cancel, this block is
					// skipped and the next one quits with Cancel; with focus anywhere else, Enter
					// means OK.
					if (escBtn == null || !escBtn.IsFocused)
					{
						this._QuitMyWnd(okBtn);
						e.Handled = true;
						return;
					}
				}
				// Reached when there is no OK button, or when Cancel has focus.
				if(escBtn!=null)
					if (escBtn.IsFocused)
					{
						this._QuitMyWnd(escBtn);
						e.Handled = true;
						return;
					}
			}
		}

		/// <summary>
		/// Named parts of the control template, filled by OnApplyTemplate; they stay null until
		/// then, which is why OnTextAlignmentChanged checks BODY.
		/// </summary>
		private ContentControl BODY;
		private StackPanel BUTTONS;
		private Border BUTTONS_AREA;
		private TextBlock CAPTION;
		private Image ICON;
		private TextBlock SUBJECT;
		/// <summary>
		/// The button whose click ended the box; within this class only Button_Click sets it, so
		/// Escape and Enter leave it unchanged.
		/// </summary>
		public CxButton Result { get; internal set; }

		/// <summary>
		/// Moves the Click subscription from the old button collection to the new one, so replaced
		/// buttons stop reporting to this box; either collection may be null.
		/// </summary>
		private static void OnButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var MB = (CxMessageBox)d;
            var oldBtns = (IEnumerable<CxButton>)e.OldValue;
            if (oldBtns != null)
                foreach (var btn in oldBtns)
                    btn.Click -= MB.Button_Click;
            var newBtns = (IEnumerable<CxButton>)e.NewValue;
            if (newBtns != null)
                foreach (var btn in newBtns)
                    btn.Click += MB.Button_Click;
        }
		/// <summary>
		/// Records the clicked button as Result and passes it to _QuitMyWnd. When the body content
		/// is a StackPanel holding a RadioButton named Holidays whose IsChecked has a value, that
		/// true or false is passed as well. A three-state radio button left unset falls back to the
		/// plain call.
		/// </summary>
		private void Button_Click(object sender, RoutedEventArgs e)
        {
            Result = (CxButton)sender;
            if (BODY.Content is StackPanel)
            {
                var i = ((StackPanel)BODY.Content).Children.OfType<RadioButton>()
                    .Where(x => x.Name.Equals("Holidays")).FirstOrDefault();
                if (i != null) if (i.IsChecked != null)
                {
                    this._QuitMyWnd(Result, i.IsChecked.Value);
                    return;
                }
            }
            this._QuitMyWnd(Result);
        }

		/// <summary>
		/// Each as-cast gives null when the template lacks a part with that name and type.
		/// CheckComponentVisibility uses every part except BODY without a null check, so the
		/// template must supply ICON, CAPTION, SUBJECT, BUTTONS_AREA and BUTTONS.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Prerequisites
			ICON = GetTemplateChild("ICON") as Image;
			CAPTION = GetTemplateChild("CAPTION") as TextBlock;
			SUBJECT = GetTemplateChild("SUBJECT") as TextBlock;
			BODY = GetTemplateChild("BODY") as ContentControl;
			BUTTONS_AREA = GetTemplateChild("BUTTONS_AREA") as Border;
			BUTTONS = GetTemplateChild("BUTTONS") as StackPanel;
			base.OnApplyTemplate();
			OnTextAlignmentChanged(this, new DependencyPropertyChangedEventArgs(TextAlignmentProperty, TextAlignment, TextAlignment));
			// Initializations

			CheckComponentVisibility();
		}

		/// <summary>
		/// Runs only from OnApplyTemplate, so the parts reflect the property values present at that
		/// moment; the change callbacks below do not run it again.
		/// </summary>
		private void CheckComponentVisibility()
		{
			// Null and empty text both collapse the caption; any other text, even a single space,
			// shows it.
			if (Caption == null)
				CAPTION.Visibility = Visibility.Collapsed;
			else
			if (Caption == "")
				CAPTION.Visibility = Visibility.Collapsed;
			else
				CAPTION.Visibility = Visibility.Visible;
			if (Subject == null)
				SUBJECT.Visibility = Visibility.Collapsed;
			else
			if (Subject == "")
				SUBJECT.Visibility = Visibility.Collapsed;
			else
				SUBJECT.Visibility = Visibility.Visible;
			// With no icon the image part collapses; otherwise its Source comes from MessageIcon.
			if (MessageIcon == null)
				ICON.Visibility = Visibility.Collapsed;
			else
			{
				ICON.Source = MessageIcon;
				ICON.Visibility = Visibility.Visible;
			}

			var btns = Buttons;
			// Clearing first leaves the panel holding exactly the current Buttons.
			BUTTONS.Children.Clear();
			int n = 0;
			// Only null collapses the button area; an empty collection keeps it visible with no
			// buttons in it.
			if (Buttons != null)
			{
				BUTTONS_AREA.Visibility = Visibility.Visible;
				foreach (var btn in Buttons)
				{
					// A right margin of 5 units spaces neighbouring buttons.
					btn.Margin = new Thickness(0, 0, 5, 0);
					btn.Click -= Button_Click;
					btn.Click += Button_Click;
					BUTTONS.Children.Add(btn);
					n++;
				}
			}else
				BUTTONS_AREA.Visibility = Visibility.Collapsed;
		}
		public object Body
		{
			get { return GetValue(BodyProperty); }
			set { SetValue(BodyProperty, value); }
		}

		/// <summary>
		/// How the Buttons will be aligned in the button area?
		/// </summary>
		[Category("Message")]
		public HorizontalAlignment ButtonAreaAlignment
		{
			get { return (HorizontalAlignment)GetValue(ButtonAreaAlignmentProperty); }
			set { SetValue(ButtonAreaAlignmentProperty, value); }
		}

		/// <summary>
		/// Background for the CxMessageBox Button Area
		/// </summary>
		[Category("Message")]
		public System.Windows.Media.Brush ButtonAreaBackg
		{
			get { return (System.Windows.Media.Brush)GetValue(ButtonAreaBackgProperty); }
			set { SetValue(ButtonAreaBackgProperty, value); }
		}

		/// <summary>
		/// Buttons for the CxMessageBox (MANDATORY)
		/// </summary>
		[Category("Message")]
		public IEnumerable<CxButton> Buttons
		{
			get { return (IEnumerable<CxButton>)GetValue(ButtonsProperty); }
			set { SetValue(ButtonsProperty, value); }
		}

		/// <summary>
		/// Caption of the Message Box window
		/// </summary>
		[Category("Message")]
		public string Caption
		{
			get { return (string)GetValue(CaptionProperty); }
			set { SetValue(CaptionProperty, value); }
		}

		/// <summary>
		/// Background setter for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public System.Windows.Media.Brush CaptionBackg
		{
			get { return (System.Windows.Media.Brush)GetValue(CaptionBackgProperty); }
			set { SetValue(CaptionBackgProperty, value); }
		}

		/// <summary>
		/// FontFamily for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public System.Windows.Media.FontFamily CaptionFontFamily
		{
			get { return (System.Windows.Media.FontFamily)GetValue(CaptionFontFamilyProperty); }
			set { SetValue(CaptionFontFamilyProperty, value); }
		}

		/// <summary>
		/// FontSize for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public double CaptionFontSize
		{
			get { return (double)GetValue(CaptionFontSizeProperty); }
			set { SetValue(CaptionFontSizeProperty, value); }
		}

		/// <summary>
		/// FontStyle for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public System.Windows.FontStyle CaptionFontStyle
		{
			get { return (System.Windows.FontStyle)GetValue(CaptionFontStyleProperty); }
			set { SetValue(CaptionFontStyleProperty, value); }
		}

		/// <summary>
		/// FontWeight for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public System.Windows.FontWeight CaptionFontWeight
		{
			get { return (System.Windows.FontWeight)GetValue(CaptionFontWeightProperty); }
			set { SetValue(CaptionFontWeightProperty, value); }
		}

		/// <summary>
		/// Foreground for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public System.Windows.Media.Brush CaptionForeg
		{
			get { return (System.Windows.Media.Brush)GetValue(CaptionForegProperty); }
			set { SetValue(CaptionForegProperty, value); }
		}

		/// <summary>
		/// TextAlignment for the CxMessageBox Caption
		/// </summary>
		[Category("Message")]
		public System.Windows.TextAlignment CaptionTextAlignment
		{
			get { return (System.Windows.TextAlignment)GetValue(CaptionTextAlignmentProperty); }
			set { SetValue(CaptionTextAlignmentProperty, value); }
		}

		/// <summary>
		/// What icon is use for the Message.
		/// </summary>
		[Category("Message")]
		public System.Windows.Media.ImageSource MessageIcon
		{
			get { return (System.Windows.Media.ImageSource)GetValue(MessageIconProperty); }
			set { SetValue(MessageIconProperty, value); }
		}

		/// <summary>
		/// Subject text for the CxMessageBox
		/// </summary>
		[Category("Message")]
		public string Subject
		{
			get { return (string)GetValue(SubjectProperty); }
			set { SetValue(SubjectProperty, value); }
		}

		/// <summary>
		/// Text of the CxMessageBox body (MANDATORY)
		/// </summary>
		[Category("Message")]
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// TextAlignment for the CxMessageBox body text
		/// </summary>
		[Category("Message")]
		public TextAlignment TextAlignment
		{
			get { return (TextAlignment)GetValue(TextAlignmentProperty); }
			set { SetValue(TextAlignmentProperty, value); }
		}

		private static void OnBodyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnButtonAreaAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnButtonAreaBackgChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionBackgChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionFontFamilyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionFontStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionFontWeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionForegChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnCaptionTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnMessageIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		private static void OnSubjectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		/// <summary>
		/// Translates the body text alignment into a horizontal alignment for the BODY part:
		/// Justify becomes Stretch, and any value outside the four named ones falls back to Left.
		/// </summary>
		private static void OnTextAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
			HorizontalAlignment alignment;
			switch ((TextAlignment)e.NewValue)
			{
				case TextAlignment.Center:
					alignment = HorizontalAlignment.Center;
					break;
				case TextAlignment.Left:
					alignment = HorizontalAlignment.Left;
					break;
				case TextAlignment.Right:
					alignment = HorizontalAlignment.Right;
					break;
				case TextAlignment.Justify:
					alignment = HorizontalAlignment.Stretch;
					break;
				default:
					alignment = HorizontalAlignment.Left;
					break;
			}
			// BODY is null until the template is applied; the check lets the property be set
			// before then without failing.
			if (obj.BODY != null)
				obj.BODY.HorizontalAlignment = alignment;
		}

		private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var obj = (CxMessageBox)d;
		}

		/// <summary>
		/// Points the default style key at this type, so WPF takes the control template from the
		/// style keyed by CxMessageBox in the theme resources.
		/// </summary>
		static CxMessageBox()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(CxMessageBox), new FrameworkPropertyMetadata(typeof(CxMessageBox)));
		}
    }
	/// <summary>
	/// Static icons for MessageIcon, each loaded by resource name from the assembly's embedded
	/// resources during type initialization.
	/// </summary>
	public class CxMessageIcons
	{
		public static ImageSource 
			Delete = _Extensions.ImageSourceFromEmbededRes("CxBasic.CxMessageBox.Icons.IconDelete.png"),
			Error = _Extensions.ImageSourceFromEmbededRes("CxBasic.CxMessageBox.Icons.IconError.png"),
			Help = _Extensions.ImageSourceFromEmbededRes("CxBasic.CxMessageBox.Icons.IconHelp.png"),
			Insert = _Extensions.ImageSourceFromEmbededRes("CxBasic.CxMessageBox.Icons.IconInsert.png"),
			Question = _Extensions.ImageSourceFromEmbededRes("CxBasic.CxMessageBox.Icons.IconQuestion.png");
	}
}
