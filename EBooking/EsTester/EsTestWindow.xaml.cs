/*
 * Tester window for the booking service. The user picks or types a function name, edits JSON
 * parameters in the rich text box, and Execute hands both to the EsTestWindowModel in DataContext.
 * Picking a history entry refills the function and the editor, and JsLint rewrites the editor with
 * the model's formatted lines. Every handler casts DataContext, so the model must be set before
 * any click.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System;
using System.Drawing.Printing;
using System.Linq;
using System.Diagnostics;

namespace EsTester
{
    /// <summary>
    /// Interaction logic for EsTestWindow.xaml
    /// </summary>
    public partial class EsTestWindow : Window
    {
        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        public EsTestWindow()
        {
            this.InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {            
            // send command
            string myText = getTextFromRichTextBox();

            ((EsTestWindowModel)this.DataContext).ExecuteButtonClick(this.esFunction.Text, myText, true);
        }

        private void LogsButton_Click(object sender, RoutedEventArgs e)
        {
            // show logs
            ((EsTestWindowModel)this.DataContext).ExecuteShowLogs();
        }

        private void AdminButton_Click(object sender, RoutedEventArgs e)
        {
            // show admin window
            ((EsTestWindowModel)this.DataContext).ExecuteShowAdmin();
        }

        /// <summary>
        /// Only entries with non-blank Json are loaded. Resetting the selection to null raises
        /// SelectionChanged again, but the type check ignores it, and the same entry can then be
        /// picked a second time.
        /// </summary>
        private void esCommandHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // take previex call from history and put it into input params editor
            if(this.esCommandHistory.SelectedValue is CommandHistoryEntry)
            {
                CommandHistoryEntry selectedItem = (this.esCommandHistory.SelectedValue as CommandHistoryEntry);

                if (!string.IsNullOrWhiteSpace(selectedItem.Json))
                {
                    this.esFunction.Text = (this.esCommandHistory.SelectedValue as CommandHistoryEntry).Function;

                    putJsonIntoEditor(selectedItem.Json);
                    // ukonceni editace
                    this.esCommandHistory.SelectedValue = null;
                }
            }
        }

        /// <summary>
        /// Takes the whole document as plain text, with paragraph breaks turned into newlines, so
        /// formatting is lost before the text reaches the model.
        /// </summary>
        private string getTextFromRichTextBox()
        {
            return new TextRange(this.esInputParam.Document.ContentStart, this.esInputParam.Document.ContentEnd).Text;
        }

        /// <summary>
        /// If JsLint throws, the error is traced and shown, and the editor keeps its text because
        /// the document is replaced only after all lines are built.
        /// </summary>
        private void JsLint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string myText = getTextFromRichTextBox();
                putJsonIntoEditor(myText);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.ToString());
                MessageBox.Show(ex.ToString(), "Chyba", MessageBoxButton.OK, MessageBoxImage.Hand); 
            }
        }

        /// <summary>
        /// Each line returned by the model becomes a Run followed by a LineBreak in one paragraph.
        /// Assigning a new FlowDocument discards all earlier content.
        /// </summary>
        private void putJsonIntoEditor(string myText)
        {
            Paragraph p = new Paragraph();
            foreach (string s in ((EsTestWindowModel)this.DataContext).JsLint(myText))
            {
                p.Inlines.Add(new Run(s));
                p.Inlines.Add(new LineBreak());
            }
            // put into editor
            this.esInputParam.Document = new System.Windows.Documents.FlowDocument(p);
        }
    }
}
