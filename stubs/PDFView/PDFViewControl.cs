// Stand-in for the vendor's PDF viewer control (PDFView.PDFViewControl, WinForms): holds the PDF document it is given,
// shows its size and page count with a button that opens it in the system's PDF viewer, and prints it through the
// system's print verb on the chosen printer.
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PDFView
{
    public class PDFViewControl : UserControl
    {
        public enum ControlView
        {
            All,
            AllPrinting,
            TabControl,
            ToolStripPrinting,
            ToolStrip,
            None,
            MULTIPAGECONTINUOS
        }

        public enum DefaultView
        {
            FitWidth,
            FitVisible,
            Custom
        }

        private readonly Label info = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };
        private readonly Button open = new Button { Dock = DockStyle.Bottom, Text = "Otevřít", Enabled = false };
        private string documentPath;

        public PDFViewControl()
        {
            Controls.Add(info);
            Controls.Add(open);
            open.Click += (s, e) => Process.Start(documentPath);
        }

        public ControlView ViewControl { get; set; }

        public DefaultView ViewDefault { get; set; }

        public int Zoom { get; set; }

        public void ShowView(Stream streamPDF)
        {
            documentPath = Path.Combine(Path.GetTempPath(), "ebooking-" + Guid.NewGuid().ToString("N") + ".pdf");
            using (var file = File.Create(documentPath))
            {
                if (streamPDF.CanSeek) streamPDF.Position = 0;
                streamPDF.CopyTo(file);
            }
            byte[] content = File.ReadAllBytes(documentPath);
            int pages = Regex.Matches(Encoding.ASCII.GetString(content), @"/Type\s*/Page(?!s)").Count;
            info.Text = $"PDF: {pages} str., {content.Length / 1024} kB";
            open.Enabled = true;
        }

        public void PDFPrintDocument(PrinterSettings printsettings)
        {
            if (documentPath == null) throw new InvalidOperationException("No document is shown");
            var psi = new ProcessStartInfo(documentPath) { UseShellExecute = true, CreateNoWindow = true };
            if (printsettings != null && !string.IsNullOrEmpty(printsettings.PrinterName))
            {
                psi.Verb = "printto";
                psi.Arguments = "\"" + printsettings.PrinterName + "\"";
            }
            else
            {
                psi.Verb = "print";
            }
            Process.Start(psi);
        }
    }
}
