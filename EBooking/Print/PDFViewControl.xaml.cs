/*
 * Shows a print-preview PDF in a Windows Forms viewer hosted inside WPF. The constructor
 * configures the viewer adaptor and then waits for a PrintMainModel data context. When the model
 * signals that its selected template is ready, the control calls RefreshPDFStream, and when the
 * model then reports a new LastLoadedPDFStream, that stream is shown. Print passes printer
 * settings to the same viewer. The owner must call Close to unhook the model events and dispose
 * the host, after which pdfviewHost is null.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Threading;

namespace EBooking.Print
{
    /// <summary>
    /// Interaction logic for PDFViewControl.xaml
    /// </summary>
    public partial class PDFViewControl : System.Windows.Controls.UserControl
    {
        private PdfviewAdaptor pdfview;

        /// <summary>
        /// Trace switch named after the lowercased class name. Its default value of 1 keeps it
        /// enabled unless configuration turns it off, and only RefreshPDFView checks it.
        /// </summary>
        static BooleanSwitch ssIntf = new BooleanSwitch(typeof(PDFViewControl).Name.ToLowerInvariant(), "Protokoluje rozhranni " + typeof(PDFViewControl).ToString(), "1");

        public PDFViewControl()
        {
            // Entry and exit are traced with + and - prefixes; here the class name is written
            // twice.
            Trace.WriteLine(string.Format("+{0}.{0}", this.GetType().Name));
            InitializeComponent();
            pdfview = new PdfviewAdaptor();
            pdfview.ViewControl = PdfviewAdaptor.ControlView.MULTIPAGECONTINUOS;
            pdfview.ViewDefault = PdfviewAdaptor.DefaultView.FitWidth;
            pdfview.Zoom = 100;
            pdfview.Control.Name = "pdfview";
            pdfview.Control.Dock = DockStyle.Fill;
            pdfview.Control.BackColor = System.Drawing.Color.White;
            // The viewer control fills the WindowsFormsHost declared in the XAML.
            pdfviewHost.Child = pdfview.Control;

            DataContextChanged += (sender, e) =>
            {
                PrintMainModel oldModel = e.OldValue as PrintMainModel;
                if (oldModel != null)
                {
                    oldModel.SelectedTemplateReady -= mainModel_SelectedTemplateReady;
                    oldModel.PropertyChanged -= MainModel_PropertyChanged;
                }
                // Subscribing is queued on the dispatcher, so it reads whatever DataContext holds
                // when the queued action runs, not during the change event.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                {
                    PrintMainModel printMainModel = this.DataContext as PrintMainModel;
                    if (printMainModel != null)
                    {
                        printMainModel.SelectedTemplateReady -= mainModel_SelectedTemplateReady;
                        printMainModel.PropertyChanged -= MainModel_PropertyChanged;
                        printMainModel.SelectedTemplateReady += mainModel_SelectedTemplateReady;
                        printMainModel.PropertyChanged += MainModel_PropertyChanged;
                    }
                }));
            };
            Trace.WriteLine(string.Format("-{0}.{0}", this.GetType().Name));
        }

        public void Close()
        {
            Trace.WriteLine(string.Format("+{0}.{1}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            PrintMainModel printMainModel = this.DataContext as PrintMainModel;
            if (printMainModel != null)
            {
                printMainModel.SelectedTemplateReady -= mainModel_SelectedTemplateReady;
                printMainModel.PropertyChanged -= MainModel_PropertyChanged;
            }
            try
            {
                // A NullReferenceException from disposing the host is logged and swallowed, so the
                // field is still cleared afterwards.
                pdfviewHost.Dispose();
            }
            catch (NullReferenceException nre)
            {
                valvivex.lib.ValvivexContainer.LogException(nre, @"this.pdfviewHost.Dispose();", new StackTrace(true), null);
            }
            pdfviewHost = null;
            Trace.WriteLine(string.Format("-{0}.{1}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        public void Print(System.Drawing.Printing.PrinterSettings printsettings)
        {
            Trace.WriteLine(string.Format("+{0}.{1}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name));
            pdfview.PDFPrintDocument(printsettings);
            Trace.WriteLine(string.Format("-{0}.{1}", this.GetType().Name, System.Reflection.MethodInfo.GetCurrentMethod().Name));
        }

        void MainModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PrintMainModel mainModel = sender as PrintMainModel;

            // Only a LastLoadedPDFStream change updates the view, and a null stream leaves the
            // current document shown.
            if (("LastLoadedPDFStream".Equals(e.PropertyName)) && (mainModel != null))
            {
                Trace.WriteLine(string.Format("ref"));

                MemoryStream PDFStream = mainModel.LastLoadedPDFStream;
                if (PDFStream != null)
                {
                    pdfview.ShowView(PDFStream);
                }
            }
        }

        void mainModel_SelectedTemplateReady()
        {
            // Uses the current DataContext; nothing happens when it is not a PrintMainModel.
            RefreshPDFView(this.DataContext as PrintMainModel);
        }

        private void RefreshPDFView(PrintMainModel model)
        {
            if (model != null)
            {
                // The round-trip timestamp is written only when ssIntf is enabled.
                Trace.WriteLineIf(ssIntf.Enabled, string.Format("[{0}]|GetPDFStream|{1}", ssIntf.DisplayName, DateTime.Now.ToString("o")));
                model.RefreshPDFStream();
            }
        }
    }
}
