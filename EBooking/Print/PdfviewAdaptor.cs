using System;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;
using System.IO;

namespace EBooking.Print
{
    /// <summary>
    ///Zobrazení PDF pomocí .NET Reflection
    /// </summary>
	public class PdfviewAdaptor
	{
		private Control control;
		private Type controlType;

		public PdfviewAdaptor(Control control)
		{
			this.control = control;
			this.controlType = control.GetType();
		}

		public PdfviewAdaptor() :
			this(CreatePdfViewControl() as Control)
		{ }

		#region Public properties
		/// <summary>
		/// Gets the contained control.
		/// </summary>
		public Control Control
		{
			get { return this.control; }
		}

		/// <summary>
		/// Set the view control.
        /// Nastavení zobrazení controlu
		/// </summary>
		public ControlView ViewControl
		{
			set
			{
				object viewControl = Enum.Parse(
					controlType.GetProperty("ViewControl").PropertyType,
					value.ToString());
				controlType.InvokeMember("ViewControl",
					BindingFlags.SetProperty,
					null,
					control,
					new object[] { viewControl });
			}
		}

		/// <summary>
		/// Set the default view for PDF document. Values: Fit Width, Fit Visible, Custom
		/// </summary>
		public DefaultView ViewDefault
		{
			set
			{
				object viewDefault = Enum.Parse(
					controlType.GetProperty("ViewDefault").PropertyType,
					value.ToString());
				controlType.InvokeMember("ViewDefault",
					BindingFlags.SetProperty,
					null,
					control,
					new object[] { viewDefault });
			}
		}

		/// <summary>
		/// Set the zoom for PDF document.
		/// </summary>
		public int Zoom
		{
			set
			{
				controlType.InvokeMember("Zoom",
						BindingFlags.SetProperty,
						null,
						control,
						new object[] { value });
			}
		}

		/// <summary>
		/// View control.
		/// </summary>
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

		/// <summary>
		/// Default view.
		/// </summary>
		public enum DefaultView
		{
			FitWidth,
			FitVisible,
			Custom
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Print PDF document.
		/// </summary>
		public void PDFPrintDocument(PrinterSettings printsettings)
		{
			controlType.InvokeMember("PDFPrintDocument",
				BindingFlags.InvokeMethod,
				null,
				control,
				new object[] { printsettings });
		}

		/// <summary>
		/// Show PDF document from a stream.
		/// </summary>
		public void ShowView(Stream streamPDF)
		{
			controlType.InvokeMember("ShowView",
				BindingFlags.InvokeMethod,
				null,
				control,
				new object[] { streamPDF });
		}

		#endregion

		private static object CreatePdfViewControl()
		{
			object[] param = null;
			string fullyQualifiedAssemblyName = "PDFView";
			string typeName = "PDFView.PDFViewControl";
			System.Reflection.Assembly assemblyInstance =
				System.Reflection.Assembly.Load(fullyQualifiedAssemblyName);
			if (assemblyInstance == null)
				throw new InvalidOperationException("Nepodařilo se zavést knihovnu PDFView");
			return assemblyInstance.CreateInstance(typeName,
									false,
									System.Reflection.BindingFlags.Instance |
									System.Reflection.BindingFlags.Public,
									null,
									param,
									System.Globalization.CultureInfo.CurrentCulture,
									null);
		}
	}
}
