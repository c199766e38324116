/*
 * Defines a WPF button whose caption is set through a Text property that is copied into Content.
 * Static factory properties build preset command buttons (new, edit, save, cancel, delete, OK,
 * yes, no) and four arrow buttons, and each preset is tagged with a CxButtons value in SysName.
 * AltKey reads the letter after the first underscore in the caption as the keyboard shortcut, and
 * DoClick runs click handling from code. Extra brush properties hold colours for the focus,
 * mouse-over and pressed states, and the static constructor points the default style at a theme
 * style keyed to this type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CxControls
{
    /// <summary>
    /// Declares the CommonStates visual states that a template for this control is expected to
    /// supply.
    /// </summary>
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Pressed", GroupName = "CommonStates")]
    public class CxButton : Button
    {
        #region statické položky

        /// <summary>
        /// služebná šipka dolů, pro umístění do příslušných polí
        /// </summary>
        public static CxButton ArrowDown
        {
            // Every read builds a new button, so two reads give two separate controls; this
            // matters because a WPF element can sit in only one parent at a time.
            get
            {
                // The arrow symbol is drawn as a character in the Webdings font, not as a caption
                // letter. All state brushes are white or transparent, which overrides the Silver
                // defaults registered below, so the arrow looks the same when idle, hovered or
                // pressed.
                return new CxButton()
                {
                    SysName = CxButtons.ArrowDown,
                    Text = "6",
                    FontFamily = new FontFamily("Webdings"),
                    FontSize = 20,
                    Background = Brushes.Transparent,
                    Foreground = Brushes.White,
                    BorderBrush = Brushes.White,
                    MouseOverBckg = Brushes.Transparent,
                    MouseOverForg = Brushes.White,
                    PressedBckg = Brushes.Transparent,
                    PressedForg = Brushes.White,
                };
            }
        }

        /// <summary>
        /// služebná šipka doleva, pro umístění do příslušných polí
        /// </summary>
        public static CxButton ArrowLeft
        {
            get
            {
                // Built the same way as ArrowDown; only SysName and the Webdings character differ.
                return new CxButton()
                {
                    SysName = CxButtons.ArrowLeft,
                    Text = "3",
                    FontFamily = new FontFamily("Webdings"),
                    FontSize = 20,
                    Background = Brushes.Transparent,
                    Foreground = Brushes.White,
                    BorderBrush = Brushes.White,
                    MouseOverBckg = Brushes.Transparent,
                    MouseOverForg = Brushes.White,
                    PressedBckg = Brushes.Transparent,
                    PressedForg = Brushes.White,
                };
            }
        }

        /// <summary>
        /// služebná šipka doprava, pro umístění do příslušných polí
        /// </summary>
        public static CxButton ArrowRight
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.ArrowRight,
                    Text = "4",
                    FontFamily = new FontFamily("Webdings"),
                    FontSize = 20,
                    Background = Brushes.Transparent,
                    Foreground = Brushes.White,
                    BorderBrush = Brushes.White,
                    MouseOverBckg = Brushes.Transparent,
                    MouseOverForg = Brushes.White,
                    PressedBckg = Brushes.Transparent,
                    PressedForg = Brushes.White,
                };
            }
        }

        /// <summary>
        /// služebná šipka nahoru, pro umístění do příslušných polí
        /// </summary>
        public static CxButton ArrowUp
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.ArrowUp,
                    Text = "5",
                    FontFamily = new FontFamily("Webdings"),
                    FontSize = 20,
                    Background = Brushes.Transparent,
                    Foreground = Brushes.White,
                    BorderBrush = Brushes.White,
                    MouseOverBckg = Brushes.Transparent,
                    MouseOverForg = Brushes.White,
                    PressedBckg = Brushes.Transparent,
                    PressedForg = Brushes.White,
                };
            }
        }

        /// <summary>
        /// návratové tlačítko, pro vstup do strnakce, případně návrat z fomrulářového okna
        /// </summary>
        public static CxButton Cancel
        {
            get
            {
                // Command presets set only SysName, a caption with an underscore before the
                // shortcut letter, and a minimum height of 28, and leave the brushes at their
                // registered defaults.
                return new CxButton()
                {
                    SysName = CxButtons.Cancel,
                    Text = "_Zpět",
                    MinHeight = 28,
                };
            }
        }

        /// <summary>
        /// tlačítko pro výmaz z dalších položek objektu, případně celého objektu
        /// </summary>
        public static CxButton Delete
        {
            get
            {
                // Unlike the other command presets, this one sets a fixed Height of 28 instead of
                // MinHeight, so layout keeps it at 28 whatever its content.
                return new CxButton()
                {
                    SysName = CxButtons.Delete,
                    Text = "_Zrušit",
                    Height = 28

                };
            }
        }

        /// <summary>
        /// tlačítko pro vstup do editace objektu
        /// </summary>
        public static CxButton Edit
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.Edit,
                    Text = "_Upravit",
                    MinHeight = 28
                };
            }
        }

        /// <summary>
        /// tlačítko pro vytvoření nového objektu
        /// </summary>
        public static CxButton New
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.New,
                    Text = "_Nový",
                    MinHeight = 28,
                };
            }
        }

        /// <summary>
        /// tlačítko pro odmítnutí akce
        /// </summary>
        public static CxButton No
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.No,
                    Text = "_Ne",
                    MinHeight = 28,
                };
            }
        }

        /// <summary>
        /// tlačítko pro potvrzení akce
        /// </summary>
        public static CxButton OK
        {
            get
            {
                // The caption has no underscore, so AltKey finds no shortcut letter for this
                // preset and returns Key.None.
                return new CxButton()
                {
                    SysName = CxButtons.OK,
                    Text = "OK",
                    MinHeight = 28,
                };
            }
        }

        /// <summary>
        /// tlačítko pro zápis do databáze a uzavření fomrulářového okna
        /// </summary>
        public static CxButton Save
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.Save,
                    Text = "_Uložit",
                    MinHeight = 28,
                };
            }
        }

        /// <summary>
        /// tlačítko pro potvrzení akce
        /// </summary>
        public static CxButton Yes
        {
            get
            {
                return new CxButton()
                {
                    SysName = CxButtons.Yes,
                    Text = "_Ano",
                    MinHeight = 28,
                };
            }
        }

        #endregion

        /// <summary>
        /// Buttons built through this constructor keep SysName at None, the enum's first value,
        /// because its setter is private and only the presets assign it.
        /// </summary>
        public CxButton()
            : base()
        {
            this.Focusable = true; 
        }

        /// <summary>
        /// umožní prohlídnout, jestli je v textu. resp. Content definice klávesové zkratky
        /// </summary>
        public Key AltKey
        {
            // Reads the caption from Content when it holds a string, otherwise from Text, and
            // takes the first character after the first underscore. For "_Uložit" the split yields
            // "" and "Uložit", so c becomes "U" and Key.U is returned.
            get
            {
                string content = this.Content is string ? (string)this.Content : Text;
                string c = "";
                string[] ss = content.Split('_');
                // Only the segment right after the first underscore counts. With no underscore, or
                // with an underscore as the last character, c gets no letter and the result is
                // Key.None.
                if (ss.Count() >= 2)
                {
                    if (ss[1] != "")
                    {
                        c = ss[1].Substring(0, 1);
                    }
                }
                // Upper-casing lets a lower-case letter match its Key member, so "_nový" still
                // yields Key.N.
                c = c.ToUpper();
                // The letter is compared with the names of Key members, so only a character equal
                // to a member name succeeds. A digit such as "1" finds no match because digit keys
                // are named D1 and so on, and a Czech letter like "Ž" also ends at Key.None.
                foreach (Key value in Enum.GetValues(typeof(Key)))
                {
                    if (value.ToString() == c) return value;
                }
                return Key.None;
            }
        }

        #region Barva pozadí/popředí pro různé stavy

        /// <summary>
        /// popředí pro stav GotFocus
        /// </summary>
        [Category("Brushes")]
        public Brush FocusForg
        {
            get { return (Brush)GetValue(FocusForgProperty); }
            set { SetValue(FocusForgProperty, value); }
        }
        /// <summary>
        /// All four state brushes are dependency properties, so styles, triggers and bindings can
        /// supply them. FocusForg defaults to White and the other three to Silver, unless a preset
        /// or markup sets them.
        /// </summary>
        public static readonly DependencyProperty FocusForgProperty = DependencyProperty.Register(
            "FocusForg",
            typeof(Brush),
            typeof(CxButton),
            new FrameworkPropertyMetadata(Brushes.White));

        /// <summary>
        /// pozadí při myši nad prvkem
        /// </summary>
        [Category("Brushes")]
        public Brush MouseOverBckg
        {
            get { return (Brush)GetValue(MouseOverBckgProperty); }
            set { SetValue(MouseOverBckgProperty, value); }
        }
        public static readonly DependencyProperty MouseOverBckgProperty = DependencyProperty.Register(
            "MouseOverBckg",
            typeof(Brush),
            typeof(CxButton),
            new FrameworkPropertyMetadata(Brushes.Silver));

        /// <summary>
        /// popředí při myši nad prvkem
        /// </summary>
        [Category("Brushes")]
        public Brush MouseOverForg
        {
            get { return (Brush)GetValue(MouseOverForgProperty); }
            set { SetValue(MouseOverForgProperty, value); }
        }
        public static readonly DependencyProperty MouseOverForgProperty = DependencyProperty.Register(
            "MouseOverForg",
            typeof(Brush),
            typeof(CxButton),
            new FrameworkPropertyMetadata(Brushes.Silver));

        /// <summary>
        /// pozadí při stlačené myši nad prvkem
        /// </summary>
        [Category("Brushes")]
        public Brush PressedBckg
        {
            get { return (Brush)GetValue(PressedBckgProperty); }
            set { SetValue(PressedBckgProperty, value); }
        }
        public static readonly DependencyProperty PressedBckgProperty = DependencyProperty.Register(
            "PressedBckg",
            typeof(Brush),
            typeof(CxButton),
            new FrameworkPropertyMetadata(Brushes.Silver));

        /// <summary>
        /// popředí při stlačené myši nad prvkem
        /// </summary>
        [Category("Brushes")]
        public Brush PressedForg
        {
            get { return (Brush)GetValue(PressedForgProperty); }
            set { SetValue(PressedForgProperty, value); }
        }
        public static readonly DependencyProperty PressedForgProperty = DependencyProperty.Register(
            "PressedForg",
            typeof(Brush),
            typeof(CxButton),
            new FrameworkPropertyMetadata(Brushes.Silver));

        #endregion
        
        /// <summary>
        /// Adresovací systémový název
        /// </summary>
        public CxButtons SysName { get; private set; }

        #region Text - text zobrazený ve vývoji (místo Content)

        /// <summary>
        /// text zobrazený na tlačítku (místo Content)
        /// </summary>
        [Category("Text")]
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
        /// <summary>
        /// The change callback copies each new Text into Content, so Content follows the latest
        /// Text. The callback does not run for the registered default "Button", so a button whose
        /// Text is never set gets no Content from it. AltKey reads Content first when it holds a
        /// string, so a string set directly on Content takes precedence there.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text",
            typeof(string),
            typeof(CxButton),
            new FrameworkPropertyMetadata(
                "Button",
                (d, e) => { (d as CxButton).Content = (String)e.NewValue; }));

        #endregion

        /// <summary>
        /// Runs the same OnClick path as a user click, which raises Click and executes any bound
        /// Command, so code can trigger the button without mouse or keyboard input.
        /// </summary>
        public void DoClick()
        {
            this.OnClick();
        }

        protected override void OnClick()
        {
            base.OnClick();
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Overriding DefaultStyleKey makes WPF look up the theme style keyed to CxButton instead
        /// of Button's, so the template and its visual states come from that style.
        /// </summary>
        static CxButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CxButton), new FrameworkPropertyMetadata(typeof(CxButton)));
        }

    }
}
