/*
 * Code-behind for a support panel where each button runs one maintenance operation on the
 * ServiceFunctionsModel held in DataContext. Every handler first casts DataContext and does
 * nothing when it is not that model. It then calls a model method inside try/catch and reports the
 * outcome or the exception through the CxControls message helpers. Yes/No prompts guard the
 * migration and the file exports, and the exports use a Windows Forms SaveFileDialog. The panel
 * keeps no state of its own; everything it acts on belongs to the model.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EsTester;
using CxControls;
using System.Diagnostics;
using cz.valvivex.com.EBooking;
using EbookingContract;

namespace EBooking.Forms
{
    public partial class ServiceFunctionsForm : UserControl
    {
        public ServiceFunctionsForm()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Closes the hosting window, passing an empty string as the result.
        /// </summary>
        private void Xbutton_Click(object sender, RoutedEventArgs e)
        {
            this._QuitMyWnd("");
        }

        private void EsTester_Click(object sender, RoutedEventArgs e)
		{
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                try
                {
                    var esTesterModel = model.CreateEsTesterModel();
                    // A null tester model opens no window and shows no message.
                    if (esTesterModel != null)
                    {
                        var wnd = new EsTestWindow() { DataContext = esTesterModel };
                        // The tester model is disposed only when the non-modal window closes, so
                        // it lives as long as the window and not just this handler.
                        wnd.Closed += (s, ev) => esTesterModel.Dispose();
                        wnd.Show();
                    }
                }
                catch (Exception ex)
                {
                    // Failures go to the trace output and are then shown in full, stack trace
                    // included, in a standard WPF MessageBox rather than the Cx dialogs used
                    // elsewhere.
                    Trace.WriteLine(ex.ToString());
                    MessageBox.Show(ex.ToString(), "Chyba", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void ExecuteScriptBtn_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                // SelectedItem is cast with as, so with no selection, or an item that is not a
                // ServiceScript, the model receives null.
                var scriptToRun = comboscripts.SelectedItem as ServiceScript;
                try
                {
                    // The model's return value is shown as the affected-record count; for example,
                    // 0 appears when the script touched no rows.
                    var affectedRecordsCount = model.ExecuteScript(scriptToRun);
                    this._ShowAsMessageBox("Informace", string.Format("Počet afektovaných záznamů: {0}", affectedRecordsCount), new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                }
                catch (Exception ex)
                {
                    // Only the exception message is shown here, while the handlers further down
                    // show ex.ToString().
                    this._ShowAsMessageBox("Chyba", ex.Message, new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                }
            }
        }

        private void WHDeleteBtn_Click(object sender, RoutedEventArgs e)
        {
            // This button deletes nothing; it only shows a notice that points to the maintenance
            // script that removes all working hours.
            this._ShowAsMessageBub("Od 22.10.2016 sa smazani pracovni doby vykonava scriptom \"Smazaní kompletne celé pracovní doby od všech uživatelů a kalendářů\"!", string.Empty, new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
        }

        private void ShowOldWH_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                // The form is built from the model's calendar brushes and old working-hours model,
                // then shown in an empty window placed 70 pixels above this control's top-left
                // corner.
                WorkingHoursForm wForm = new WorkingHoursForm(model.CalBrushes, model.OldWhModelparent);
                this._ShowAsEmptyWnd(wForm, this.PointToScreen(new Point(0, -70)), QuitMode.SeeMouse, AnimationMode.mouse_center, 500);
            }
        }

        private void MigrateWHBtn_Click(object sender, RoutedEventArgs e)
        {
            // Migration runs only after an explicit Yes, matched by SysName, so a null result or
            // No does nothing; the prompt asks the user to delete the old working hours first.
            var res = this._ShowAsMessageBub("Urcite zmigrovat?", "Uisti sa ze si predtym zmazal staru pracovnu dobu.", new List<CxButton> { CxButton.Yes, CxButton.No }, CxMessageIcons.Question) as CxButton;
            if (res != null && res.SysName == CxButton.Yes.SysName)
            {
                var model = this.DataContext as ServiceFunctionsModel;
                if (model != null)
                {
                    try
                    {
                        model.MigrateWH();
                        this._ShowAsMessageBox("Zmigrovane", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                    }
                    catch (Exception ex)
                    {
                        this._ShowAsMessageBox("Chyba", ex.Message, new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                    }
                }
            }
        }

        private void ShowMigratedEsInvalidRules_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                try
                {
                    // The info object decides three outcomes in order: if migration is still
                    // needed, the handler stops; a non-null EsInvalidRules is counted and offered
                    // for export; otherwise no invalid rules are reported.
                    WorkingHoursInfo wh = model.GetWorkingHoursInfo();

                    if (wh.MigrationNeeded)
                    {
                        this._ShowAsMessageBox("Potrebná migrace pracovni doby!", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                        return;
                    }
                    else if (wh.EsInvalidRules != null)
                    {
                        // The count is the number of invalidrule child nodes under EsInvalidRules;
                        // for example, three such elements give "Bylo nalezeno 3 nevalidních
                        // pravidel".
                        var count = wh.EsInvalidRules.SelectNodes("invalidrule").Count;
                        var res = this._ShowAsMessageBox("Bylo nalezeno " + count.ToString() + " nevalidních pravidel", "Přejete si je uložit do souboru?", new List<CxButton> { CxButton.Yes, CxButton.No }, CxMessageIcons.Help) as CxButton;
                        if (res != null && res.SysName == CxButton.Yes.SysName)
                        {
                            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                            sfd.Filter = "Textový soubor (*.xml)|*.xml";
                            sfd.CheckPathExists = true;
                            sfd.ValidateNames = true;
                            sfd.FileName = "es_rules_invalid";
               
                            // The file is written only when the user confirms the dialog, and the
                            // whole info object is passed to the model together with the chosen
                            // path.
                            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                var fileName = sfd.FileName;
                                model.SaveWorkingHoursInvalidEsRulesToFile(wh, fileName);
                            }
                            this._ShowAsMessageBox("Uloženo", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                        }
                    }
                    else
                    {
                        this._ShowAsMessageBox("Žádné nevalidní es pravidlá", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                    }
                }
                catch (Exception ex)
                {
                    this._ShowAsMessageBox("Chyba :(", ex.Message, new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                }
            }
        }

        private void ShowOverlappedEsApps_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                try
                {
                    AppointmentCli[] apps = model.GetOverlappedEsAppointments();

                    // An empty array leads to the "none found" message; any other length is shown
                    // as the count and offered for CSV export.
                    if(apps.Length == 0)
                    {
                        this._ShowAsMessageBox("Žádne eS objednávky s překryvem", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                    }
                    else
                    {
                        var res = this._ShowAsMessageBox("Bylo nalezeno " + apps.Length.ToString() + " eS objednávek s překryvem", "Přejete si je uložit do souboru?", new List<CxButton> { CxButton.Yes, CxButton.No }, CxMessageIcons.Help) as CxButton;
                        if (res != null && res.SysName == CxButton.Yes.SysName)
                        {
                            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
                            sfd.Filter = "Textový soubor (*.csv)|*.csv";
                            sfd.CheckPathExists = true;
                            sfd.ValidateNames = true;
                            sfd.FileName = "es_prekryv";

                            // As with the rules export, nothing is written unless the dialog
                            // returns OK.
                            if (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            {
                                var fileName = sfd.FileName;
                                model.SaveEsAppointmentsToFile(apps, fileName);
                            }
                            this._ShowAsMessageBox("Uloženo", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                        }

                    }
                }
                catch (Exception ex)
                {
                    // From here on, errors show ex.ToString(), which includes the stack trace, not
                    // just the message.
                    this._ShowAsMessageBox("Chyba :(", ex.ToString(), new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                }
            }
        }

        private void RemapPacEsApps_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                try
                {
                    // Runs at once with no confirmation prompt, unlike migration; "Hotovo" appears
                    // only if the model call returns without throwing.
                    model.RemapAllEservicesPatientIds();
                    this._ShowAsMessageBox("Hotovo", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                }
                catch (Exception ex)
                {
                    this._ShowAsMessageBox("Chyba :(", ex.ToString(), new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                }
            }
        }

        private void DisableES_Click(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as ServiceFunctionsModel;
            if (model != null)
            {
                try
                {
                    // Same pattern: no prompt, and the success message appears only when
                    // EServicesTurnOff returns normally.
                    model.EServicesTurnOff();
                    this._ShowAsMessageBox("Hotovo", "", new List<CxButton> { CxButton.OK }, CxMessageIcons.Help);
                }
                catch (Exception ex)
                {
                    this._ShowAsMessageBox("Chyba :(", ex.ToString(), new List<CxButton> { CxButton.OK }, CxMessageIcons.Error);
                }
            }
        }
	}
}
