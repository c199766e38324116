#pragma warning disable 1591

namespace EBooking.Forms {
    
    
    /// <summary>
    /// CalendarsPanelSettings
    /// </summary>
    public class CalendarsPanelSettings : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 68 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxButton Xbutton;
        
        #line default
        #line hidden
        
        
        #line 74 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxLabel titleLabel;
        
        #line default
        #line hidden
        
        
        #line 79 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Shapes.Rectangle titleLine;
        
        #line default
        #line hidden
        
        
        #line 80 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Shapes.Rectangle bottomLine;
        
        #line default
        #line hidden
        
        
        #line 81 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.StackPanel bottomBtPanel;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxButton closeBt;
        
        #line default
        #line hidden
        
        
        #line 88 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxButton resetBt;
        
        #line default
        #line hidden
        
        
        #line 94 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxButton saveBt;
        
        #line default
        #line hidden
        
        
        #line 242 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelTextSizeNormal;
        
        #line default
        #line hidden
        
        
        #line 247 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelTextSizeSmall;
        
        #line default
        #line hidden
        
        
        #line 251 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelTextSizeLarge;
        
        #line default
        #line hidden
        
        
        #line 268 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxCheckBox deactivateLoggedUserCalendar;
        
        #line default
        #line hidden
        
        
        #line 272 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal CxControls.CxCheckBox isCalendarsPanelRadioMode;
        
        #line default
        #line hidden
        
        
        #line 290 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelSortCustom;
        
        #line default
        #line hidden
        
        
        #line 295 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelSortByFullName;
        
        #line default
        #line hidden
        
        
        #line 300 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelSortByShortName;
        
        #line default
        #line hidden
        
        
        #line 318 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelDisplNameFull;
        
        #line default
        #line hidden
        
        
        #line 321 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelDisplNameShort;
        
        #line default
        #line hidden
        
        
        #line 325 "..\..\..\Forms\CalendarsPanelSettings.xaml"
        internal System.Windows.Controls.RadioButton calendarsPanelDisplNameByLength;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(CalendarsPanelSettings).Name.ToLowerInvariant(), string.Concat("Protokoluje rozhranni ", typeof(CalendarsPanelSettings).ToString()), "1");

        public CalendarsPanelSettings(CalendarsPanelSettingsModel model) {
            this.DataContext = model;
            InitializeComponent();
        }

        private void closeBt_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (CxControls._Extensions._IsMyWndReady(this)) {
                CxControls._Extensions._QuitMyWnd(this, null, null);
            }
        }

        private void saveBt_Click(object sender, System.Windows.RoutedEventArgs e) {
            CalendarsPanelSettingsModel model = this.DataContext as CalendarsPanelSettingsModel;
            if (model != null) {
                model.Save();
            }
            if (CxControls._Extensions._IsMyWndReady(this)) {
                CxControls._Extensions._QuitMyWnd(this, null, null);
            }
        }

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/EBooking;component/forms/calendarspanelsettings.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Forms\CalendarsPanelSettings.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.Xbutton = ((CxControls.CxButton)(target));
            
            #line 69 "..\..\..\Forms\CalendarsPanelSettings.xaml"
            this.Xbutton.Click += new System.Windows.RoutedEventHandler(this.closeBt_Click);
            
            #line default
            #line hidden
            return;
            case 2:
            this.titleLabel = ((CxControls.CxLabel)(target));
            return;
            case 3:
            this.titleLine = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 4:
            this.bottomLine = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 5:
            this.bottomBtPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 6:
            this.closeBt = ((CxControls.CxButton)(target));
            
            #line 84 "..\..\..\Forms\CalendarsPanelSettings.xaml"
            this.closeBt.Click += new System.Windows.RoutedEventHandler(this.closeBt_Click);
            
            #line default
            #line hidden
            return;
            case 7:
            this.resetBt = ((CxControls.CxButton)(target));
            
            #line 95 "..\..\..\Forms\CalendarsPanelSettings.xaml"
            this.resetBt.Click += new System.Windows.RoutedEventHandler(this.closeBt_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            this.saveBt = ((CxControls.CxButton)(target));
            
            #line 101 "..\..\..\Forms\CalendarsPanelSettings.xaml"
            this.saveBt.Click += new System.Windows.RoutedEventHandler(this.saveBt_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            this.calendarsPanelTextSizeNormal = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 10:
            this.calendarsPanelTextSizeSmall = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 11:
            this.calendarsPanelTextSizeLarge = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 12:
            this.deactivateLoggedUserCalendar = ((CxControls.CxCheckBox)(target));
            return;
            case 13:
            this.isCalendarsPanelRadioMode = ((CxControls.CxCheckBox)(target));
            return;
            case 14:
            this.calendarsPanelSortCustom = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 15:
            this.calendarsPanelSortByFullName = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 16:
            this.calendarsPanelSortByShortName = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 17:
            this.calendarsPanelDisplNameFull = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 18:
            this.calendarsPanelDisplNameShort = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 19:
            this.calendarsPanelDisplNameByLength = ((System.Windows.Controls.RadioButton)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
