#pragma warning disable 1591

namespace EBooking.Forms {
    
    
    /// <summary>
    /// AppointmentRepeatForm
    /// </summary>
    public class AppointmentRepeatForm : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 69 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxButton Xbutton;
        
        #line default
        #line hidden
        
        
        #line 75 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxLabel titleLabel;
        
        #line default
        #line hidden
        
        
        #line 76 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal System.Windows.Shapes.Rectangle titleLine;
        
        #line default
        #line hidden
        
        
        #line 81 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal System.Windows.Shapes.Rectangle bottomLine;
        
        #line default
        #line hidden
        
        
        #line 82 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal System.Windows.Controls.StackPanel bottomBtPanel;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxButton closeBt;
        
        #line default
        #line hidden
        
        
        #line 89 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxButton resetBt;
        
        #line default
        #line hidden
        
        
        #line 95 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxButton saveBt;
        
        #line default
        #line hidden
        
        
        #line 218 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxTextBox DateLabel;
        
        #line default
        #line hidden
        
        
        #line 219 "..\..\..\Forms\AppointmentRepeatForm.xaml"
        internal CxControls.CxTextBox dateTb;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(CategoryTypesForm).Name.ToLowerInvariant(), string.Concat("Protokoluje rozhranni ", typeof(CategoryTypesForm).ToString()), "1");

        public AppointmentRepeatForm(CalendarsPanelSettingsModel model) {
            this.DataContext = model;
            InitializeComponent();
        }

        private void closeBt_Click(object sender, System.Windows.RoutedEventArgs e) {
            if (CxControls._Extensions._IsMyWndReady(this)) {
                CxControls._Extensions._QuitMyWnd(this, null, null);
            }
        }

        private void save() {
        }

        private void saveBt_Click(object sender, System.Windows.RoutedEventArgs e) {
            save();
            if (CxControls._Extensions._IsMyWndReady(this)) {
                CxControls._Extensions._QuitMyWnd(this, null, null);
            }
        }

        private void UserControl_Loaded(object sender, System.Windows.RoutedEventArgs e) {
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
            System.Uri resourceLocater = new System.Uri("/EBooking;component/forms/appointmentrepeatform.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\..\Forms\AppointmentRepeatForm.xaml"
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
            this.Loaded += new System.Windows.RoutedEventHandler(this.UserControl_Loaded);
            return;
            case 2:
            this.Xbutton = ((CxControls.CxButton)(target));
            
            #line 70 "..\..\..\Forms\AppointmentRepeatForm.xaml"
            this.Xbutton.Click += new System.Windows.RoutedEventHandler(this.closeBt_Click);
            
            #line default
            #line hidden
            return;
            case 3:
            this.titleLabel = ((CxControls.CxLabel)(target));
            return;
            case 4:
            this.titleLine = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 5:
            this.bottomLine = ((System.Windows.Shapes.Rectangle)(target));
            return;
            case 6:
            this.bottomBtPanel = ((System.Windows.Controls.StackPanel)(target));
            return;
            case 7:
            this.closeBt = ((CxControls.CxButton)(target));
            
            #line 85 "..\..\..\Forms\AppointmentRepeatForm.xaml"
            this.closeBt.Click += new System.Windows.RoutedEventHandler(this.closeBt_Click);
            
            #line default
            #line hidden
            return;
            case 8:
            this.resetBt = ((CxControls.CxButton)(target));
            
            #line 96 "..\..\..\Forms\AppointmentRepeatForm.xaml"
            this.resetBt.Click += new System.Windows.RoutedEventHandler(this.closeBt_Click);
            
            #line default
            #line hidden
            return;
            case 9:
            this.saveBt = ((CxControls.CxButton)(target));
            
            #line 102 "..\..\..\Forms\AppointmentRepeatForm.xaml"
            this.saveBt.Click += new System.Windows.RoutedEventHandler(this.saveBt_Click);
            
            #line default
            #line hidden
            return;
            case 10:
            this.DateLabel = ((CxControls.CxTextBox)(target));
            return;
            case 11:
            this.dateTb = ((CxControls.CxTextBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
