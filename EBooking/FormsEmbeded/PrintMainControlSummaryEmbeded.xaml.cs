/*
 * Code-behind of the print-preview panel: it wires the PrintMainModel found in the DataContext to
 * view callbacks, then forwards button clicks, key presses and mouse gestures to that model.
 * Column rearranging is a drag and drop that shares DragSource and startPoint. A left-button press
 * records the column, a long enough mouse move starts DoDragDrop with the column model under a
 * fixed format key, and a drop on a column list or on another column asks the layout model to move
 * or insert it. Header resizing passes mouse positions to each header column model and ends by
 * passing null. Email and SMS sends filter the displayed rows, then either show a
 * template-selection form or send at once.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using EBooking.Forms;
using CxControls;
using System.ComponentModel;
using EBooking.Print;
using EBooking.UserControls;
using cz.valvivex.com.EBooking;
using EbookingContract;
using System.Diagnostics;
using System.Reactive.Linq;

namespace EBooking.FormsEmbeded
{
	/// <summary>
	/// Interaction logic for PrintMainControlSummaryEmbeded.xaml
	/// </summary>
	public partial class PrintMainControlSummaryEmbeded : UserControl{
	
        /// <summary>
        /// The default value "1" turns the switch on unless configuration sets it otherwise; it
        /// gates the generator-status trace written in the constructor.
        /// </summary>
        private static System.Diagnostics.BooleanSwitch ssIntf = new System.Diagnostics.BooleanSwitch(typeof(PrintMainControlSummaryEmbeded).Name.ToLowerInvariant(), $"Protokoluje rozhranni {typeof(PrintMainControlSummaryEmbeded).ToString()}", "1");

		/// <summary>
		/// Format key shared by the DataObject built when a drag starts and by every drag-enter and
		/// drop check, so all of them must use this same value.
		/// </summary>
		const String DATAOBJECTNAME = "printcolumn";
		/// <summary>
		/// Column control pressed last with the left button; it is null after a press on a
		/// non-draggable part or after a finished drop, and then no drag starts.
		/// </summary>
		UserControl DragSource = null;
		/// <summary>
		/// Window-relative press position, the reference for the drag-distance test.
		/// </summary>
		Point? startPoint;

		public PrintMainControlSummaryEmbeded(){
			this.InitializeComponent();
			this.DataContextChanged += (sender, e) => {
				var oldModel = e.OldValue as PrintMainModel;
				if (oldModel != null) oldModel.PropertyChanged -= mainModel_PropertyChanged;
				// Deferred through the dispatcher so the wiring runs after the DataContext change
				// has finished, not inside the change notification.
				this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => {
					var mainModel = this.DataContext as PrintMainModel;
					if (mainModel != null) {
						mainModel.DataTemplateService = new Action<DataTemplate>((DataTemplate datatemplate) => {
							this.dataItemsControls.ItemTemplate = datatemplate;
						});
						mainModel.QuestionMessageService = new Func<String, String, bool>((String caption, String msg) => {
							// Any answer other than Yes, including a closed box that returns null,
							// counts as false.
							CxButton title = (CxButton)this._ShowAsMessageBox(caption, msg, new CxButton[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Delete);
							return (title != null && title.SysName == CxButton.Yes.SysName);
						});
						// Static service, so the fixed width applies to every layout model, not
						// only to this control's model.
						PrintLayoutModel.HeaderColumnsItemsControlActualWidthService = new Func<double>(() => {
							return 720;
						});
						mainModel.PropertyChanged -= mainModel_PropertyChanged;
						mainModel.PropertyChanged += mainModel_PropertyChanged;
						// Emits only when the item containers have been generated, so the model
						// can react once rows really exist.
						var statuschangeObservable = Observable.FromEventPattern<EventArgs>(
								dataItemsControls.ItemContainerGenerator, "StatusChanged")
								.Where(dummye => {
                                    Trace.WriteLineIf(ssIntf.Enabled, $"[{ssIntf.DisplayName}]|statusChangeObservable|{DateTime.Now:o}|status: {dataItemsControls.ItemContainerGenerator.Status.ToString()}");
                                    return (dataItemsControls.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated);								
						});

						// Init receives the dispatcher and the observable before Load runs, so
						// loading can already rely on them.
						mainModel.Init(this.Dispatcher, statuschangeObservable);
						mainModel.Load();
					}
				}));
			};
		}

		private void AppointmentDetail_Loaded(object sender, RoutedEventArgs e){

		}

		private void defaultTemplateBtn_Click(object sender, RoutedEventArgs e){
			// Yes means the template is set for every user; any other answer, or none, means
			// false.
			CxButton title = (CxButton)this._ShowAsMessageBox("Rozehrát nastavení na ostatní počítače?", String.Empty, new CxButton[] { CxButton.Yes, CxButton.No }, CxMessageIcons.Question);
			bool defaultTemplateForEveryUser = (title != null && title.SysName == CxButton.Yes.SysName);

                var mainModel = this.DataContext as PrintMainModel;
			    if (mainModel != null) mainModel.SetCurrentTemplateFavourite(defaultTemplateForEveryUser);
		}

		private void ItemsControl_DragEnter(object sender, DragEventArgs e){
			// Data without a print column shows the no-drop cursor.
			if (!e.Data.GetDataPresent(DATAOBJECTNAME)) {
				e.Effects = DragDropEffects.None;
			}
		}

		private void ItemsControl_Drop(object sender, DragEventArgs e){
			if (e.Data.GetDataPresent(DATAOBJECTNAME)) {
				object body = e.Data.GetData(DATAOBJECTNAME);
				// The exact type test excludes ItemsControl subclasses; the Tag must hold the name
				// of the target column collection, and a non-string Tag makes the cast throw.
				if (sender != null && body is PrintColumnModel && sender.GetType() == typeof(ItemsControl)) {
                    var mainModel = this.DataContext as PrintMainModel;
                    if (mainModel != null) mainModel.PrintLayoutModel.MovePrintColumnToCollection(body, (String)((ItemsControl)sender).Tag);
					this.DragSource = null;
				}
			}
		}

		private void ItemsControl_PreviewMouseMove(object sender, MouseEventArgs e){
			// GetPosition(null) gives coordinates relative to the window root, the same frame as
			// startPoint.
			Point? mousePos = e.GetPosition(null);
			if (startPoint.HasValue) {
				Vector diff = startPoint.Value - mousePos.Value;
				if (e.LeftButton == MouseButtonState.Pressed) {
					// Example with a threshold of 4: a move from (100,50) to (103,50) gives
					// |diff.X| = 3 and starts no drag, while a move to (105,50) gives 5 and does.
					if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance) {
						if (this.DragSource != null) {
							object dataToDrag = this.DragSource.DataContext;
							DataObject data = new DataObject(DATAOBJECTNAME, dataToDrag);

							// DoDragDrop blocks until the drop ends, and the drop handlers then
							// clear DragSource.
							DragDrop.DoDragDrop(this.DragSource, data, DragDropEffects.Move);
							e.Handled = true;
						}
					}
				}
			}
		}

		private void mainModel_PropertyChanged(object sender, PropertyChangedEventArgs e){
			// Only ScrollOffset changes are mirrored, by scrolling the row list to the model's
			// offset.
			if (e.PropertyName == "ScrollOffset") {
				var mainModel = sender as PrintMainModel;
				if (mainModel != null) {
					this.setOffset(mainModel.ScrollOffset);
				}
			}
		}

		private void OpenDedicatedPrintWindow(PrintMainModel mainModel){
            Point position = new Point(35, 75);
            // The fixed offset is converted through PointScreenFromMonitor of the control's
            // monitor before it is used as the window position.
            position = this.MyMonitor().PointScreenFromMonitor(position);
            // A separate Basic-mode model backs the dialog and is disposed when the using block
            // ends, after its Result has been read.
            using (PrintMainModel printMainModel = mainModel.GetNewPrintMainModel(PrintPlanModeEnum.Basic)){
                PrintWindow printWindow = new PrintWindow();
                printWindow.DataContext = printMainModel;
                printWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
                printWindow.Left = position.X;
                printWindow.Top = position.Y;
                printWindow.Owner = this._MyWindow();
                printWindow.ShowDialog();
                // ShowDialog has returned by now, so Result holds the user's choice; a single
                // value can match at most one of the two sends.
                if (printMainModel.Result == PrintResult.Email)
                {
                    sendEmailLogic(printMainModel);
                }
                if (printMainModel.Result == PrintResult.Sms)
                {
                    sendSmsLogic(printMainModel);
                }
                // Owner and DataContext are detached before Close, so the closed window keeps no
                // link to this window or to the model being disposed.
                printWindow.Owner = null;
                printWindow.DataContext = null;
                printWindow.Close();
            }
		}

		private void printButton_Click(object sender, RoutedEventArgs e){
            var mainModel = this.DataContext as PrintMainModel;
            if (mainModel != null){
                // In embedded list mode the panel does not print itself and opens the dedicated
                // print window instead.
                if (mainModel.PrintPlanMode == PrintPlanModeEnum.PrintPlanListEmbedded){
                    OpenDedicatedPrintWindow(mainModel);
                    return;
                }
				// Data is refreshed from the current template before the PDF view prints, so the
				// printout matches the layout.
				mainModel.RefreshDataByTemplate();
					this.pdfviewControl.Print(null);
			}
		}

		private void PrintColumnControl_Drop(object sender, DragEventArgs e){
			if (e.Data.GetDataPresent(DATAOBJECTNAME)) {
				object body = e.Data.GetData(DATAOBJECTNAME);
				if (sender != null && body != null && sender.GetType() == typeof(PrintColumnControl)) {
					object printColumnModelInPlace = ((PrintColumnControl)sender).DataContext;
					// A drop on the column's own control is ignored, because the reference
					// comparison finds the same model.
					if (printColumnModelInPlace != null && printColumnModelInPlace != body) {
                        var mainModel = this.DataContext as PrintMainModel;
                        if (mainModel != null) mainModel.PrintLayoutModel.InsertModelAt(printColumnModelInPlace, body);
						this.DragSource = null;
					}
				}
				// Marked handled whenever column data is present, so the bubbling Drop does not
				// also reach ItemsControl_Drop and move the column a second time.
				e.Handled = true;
			}
		}

		private void PrintColumn_DragDrop_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e){
			this.startPoint = e.GetPosition(null);
			this.DragSource = (UserControl)sender;
		}

		private void PrintColumn_NotDrag_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e){
			this.DragSource = null;
		}

		private void printToFileButton_Click(object sender, RoutedEventArgs e){
            var mainModel = this.DataContext as PrintMainModel;
			if (mainModel != null) {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
				saveFileDialog.Filter = "Textový soubor (*.txt)|*.txt|PDF (*.pdf)|*.pdf";
				saveFileDialog.CheckPathExists = true;
				saveFileDialog.ValidateNames = true;
				// The slash is replaced because it is not allowed in a Windows file name; for
				// example "A/B" is proposed as "A-B".
				saveFileDialog.FileName = mainModel.GetActualPrintHeader().Replace('/', '-');
				if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
					String selFile = saveFileDialog.FileName;
					// The format follows the suffix of the chosen name; a name ending in neither
					// suffix saves nothing.
					if (selFile.EndsWith(".pdf")) {
						mainModel.SaveToFile(selFile, PrintFileType.PDF);
					}
					if (selFile.EndsWith(".txt")) {
						mainModel.SaveToFile(selFile, PrintFileType.TXT);
					}
				}
			}
		}

		private void saveAs_Click(object sender, RoutedEventArgs e){
            var mainModel = this.DataContext as PrintMainModel;
			if (mainModel != null) {
				// The same panel and TextBox are shown on every pass of the loop below, so the
				// typed name stays after an error.
				StackPanel panel = new StackPanel();
				panel.Orientation = System.Windows.Controls.Orientation.Horizontal;
				Label label = new Label();
                label.Content = "Název :";
				panel.Children.Add(label);
				TextBox textBox = new TextBox();
				textBox.Width = 200;
				textBox.VerticalContentAlignment = VerticalAlignment.Center;
				panel.Children.Add(textBox);

				for (; ;) {
                    CxButton response = (CxButton)this._ShowAsMessageBox("Zadejte název nové šablony", panel, new CxButton[] { CxButton.OK, CxButton.Cancel }, CxMessageIcons.Insert);
					if (response != null && response.SysName == CxButton.OK.SysName) {
						// An empty name shows an error, then the loop asks again.
						if (String.IsNullOrEmpty(textBox.Text)) {
                            this._ShowAsMessageBox("Šablona musí mít neprázdny název", String.Empty, new CxButton[] { CxButton.OK }, CxMessageIcons.Error);
						} else {
							PrintTemplateWrapper wrapper = mainModel.GetTemplateByLabel(textBox.Text);
							if (wrapper != null) {
                                CxButton Questionresponse = (CxButton)this._ShowAsMessageBox("Existuje šablona se stejným jménem", "Přejete si jí přepsat?", new CxButton[] { CxButton.OK, CxButton.Cancel }, CxMessageIcons.Question);
								// Cancel returns to the name prompt; OK or a closed box (null)
								// overwrites the template.
								if (Questionresponse != null && Questionresponse.SysName == CxButton.Cancel.SysName) {
									continue;
								} else {
									//ulozit sablonu
									mainModel.SaveCurrentTemplateAs(textBox.Text, wrapper.ID);
								}
							} else {
								mainModel.SaveCurrentTemplateAs(textBox.Text, Guid.NewGuid());
							}
							break;
						}
					} else {
						// Cancel or a closed prompt leaves without saving.
						break;
					}
				}
			}
		}

		private void SaveTemplateBtn_Click(object sender, RoutedEventArgs e){
            var mainModel = this.DataContext as PrintMainModel;
			if (mainModel != null) {
				// A fixed label is used, so repeated saves keep overwriting one template once it
				// exists.
				PrintTemplateWrapper wrapper = mainModel.GetTemplateByLabel("embededFormModified");
				if (wrapper != null) {
					mainModel.SaveCurrentTemplateAs("embededFormModified", wrapper.ID);
				} else {
					mainModel.SaveCurrentTemplateAs("embededFormModified", Guid.NewGuid());
				}
			}
		}

		private void SelHeadersStackPanel_MouseLeave(object sender, MouseEventArgs e){
			this.StopResizingIfAny(sender as StackPanel);
		}

		private void SelHeadersStackPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e){
			this.StopResizingIfAny(sender as StackPanel);
		}

		private void SelHeadersStackPanel_MouseMove(object sender, MouseEventArgs e){
			// The window-relative position goes to every header column model, and each model
			// decides whether it is resizing.
			Point position = e.GetPosition(null);
			foreach (var item in (sender as StackPanel).Children) {
				if (item is ContentPresenter) {
					object presented = ((ContentPresenter)item).Content;
					if (presented is PrintHeaderColumnModel) {
						((PrintHeaderColumnModel)presented).MouseChanged(position);
					}
				}
			}
			// Handled here, so the move does not also reach the drag handler on the enclosing
			// ItemsControl.
			e.Handled = true;
		}

		private void sendEmailButton_Click(object sender, RoutedEventArgs e){
            var mainModel = this.DataContext as PrintMainModel;
            if (mainModel != null){
                sendEmailLogic(mainModel);
            }
        }

        private void sendEmailLogic(PrintMainModel mainModel)
        {
            // Rows with an empty AppointmentID are not appointments and are left out of the email.
            var printDatas = mainModel.GetDataToShow().Where(pd => pd.AppointmentID != Guid.Empty).ToArray();
            SendEmailRequest sendEmailRequest = new SendEmailRequest {Type = SendEmailRequestTypeEnum.SendEmailByPrintDataModels, PrintDataModels = printDatas};
            EmailTemplateSelectAndSendFormModel emailTemplateSelectAndSendForm = new EmailTemplateSelectAndSendFormModel(mainModel, sendEmailRequest);
            // With always-select on, the form shown at (400,300) handles the sending; otherwise
            // the request goes out directly.
            if (mainModel.EmailTemplateAlwaysSelect){
                EmailTemplateSelectAndSendForm form = new EmailTemplateSelectAndSendForm(emailTemplateSelectAndSendForm);
                Point position = new Point(400, 300);
                this._ShowAsEmptyWnd(form, position);
            }
            else{
                mainModel.SendEmailByRequest(sendEmailRequest);
            }
        }

        private void sendSmsButton_Click(object sender, RoutedEventArgs e){
			var mainModel = this.DataContext as PrintMainModel;
			if (mainModel != null) {
                sendSmsLogic(mainModel);
			}
		}

        private void sendSmsLogic(PrintMainModel mainModel)
        {
            var printDatas = mainModel.GetDataToShow().Where(pd => pd.AppointmentID != Guid.Empty);
            Guid[] guids = null;
            // With several rows, only appointments starting today or later are texted, since
            // Now.Date is today's midnight; a single row is texted whatever its date. Example:
            // three rows with one from yesterday give two IDs, and one row from yesterday gives
            // one ID.
            if (printDatas.Count() > 1){
                guids = printDatas.Where(x => x.StartDate >= DateTime.Now.Date).Select(x => x.AppointmentID).ToArray();
            } else {
                guids = printDatas.Select(x => x.AppointmentID).ToArray();
            }
            Guid eventType = Guid.Parse("d41e19f3-6ce6-48eb-9e96-73352a1880a9");
            SendSmsRequest sendSmsRequest = new SendSmsRequest
                {Type = SendSmsRequestTypeEnum.SendSmsByAppIds, AppIds = guids, EventType = eventType, SmsTypeAction = SmsForActionTypeEnum.Thanks};
            sendSmsRequest.SmsForAbsencesToo = false;
            SmsTemplateSelectAndSendFormModel smsTemplateSelectAndSendForm = new SmsTemplateSelectAndSendFormModel(mainModel, sendSmsRequest);
            if (mainModel.SmsTemplateAlwaysSelect){
                SmsTemplateSelectAndSendForm form = new SmsTemplateSelectAndSendForm(smsTemplateSelectAndSendForm);
                Point position = new Point(400, 300);
                object result = this._ShowAsEmptyWnd(form, position, default(QuitMode), AnimationMode.Fade, mainModel.AnimationTime);
                // Only a Send result from the form sends the SMS; closing the form in any other
                // way sends nothing.
                if (result != null && result is SmsTemplateSelectAndSendForm.ResultAction && (SmsTemplateSelectAndSendForm.ResultAction) result == SmsTemplateSelectAndSendForm.ResultAction.SEND){
                    mainModel.SendSmsByRequest(sendSmsRequest);
                }
            }
            else{
                mainModel.SendSmsByRequest(sendSmsRequest);
            }
        }

		private void setOffset(Double offset){
            // FindName returns null before the template is applied, and then the scroll request is
            // dropped.
            ScrollViewer itemsControlScrollviewer = this.dataItemsControls.Template.FindName("itemsControlScrollviewer", dataItemsControls) as ScrollViewer;
			if (itemsControlScrollviewer != null) {
				itemsControlScrollviewer.ScrollToVerticalOffset(offset);
			}
		}

		private void StopResizingIfAny(StackPanel panel){
			if (panel != null) {
				foreach (var item in panel.Children) {
					if (item is ContentPresenter) {
						object presented = ((ContentPresenter)item).Content;
						if (presented is PrintHeaderColumnModel) {
							((PrintHeaderColumnModel)presented).MouseChanged(null);
						}
					}
				}
			}
			// Dropping onto the selected header list is allowed again once any resizing has ended.
			this.SelectedHeaderColumnsItemsControl.AllowDrop = true;
		}



		private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e){
			// These three keys are marked handled even when there is no model, so they never reach
			// the child controls.
			if (e.Key == Key.Down || e.Key == Key.Up || e.Key == Key.Return) {
				PrintMainModel mainModel = this.DataContext as PrintMainModel;
				if (mainModel != null && mainModel.PrintLayoutModel != null) {
					if (e.Key == Key.Down) {
						mainModel.SelectNextItem(true);
					}
					if (e.Key == Key.Up) {
						mainModel.SelectNextItem(false);
					}
					if (e.Key == Key.Return) {
						// Return calls the double-click handling with null, and the model then
						// picks the appointment itself.
						mainModel.ChangeDoubleclickedApp(null);
					}
				}
				e.Handled = true;
			}
		}
	}
}
