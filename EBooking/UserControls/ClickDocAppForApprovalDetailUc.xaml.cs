/*
 * Passes each button click to the ClickDocAppForApprovalDetailModel held in DataContext and does
 * nothing when DataContext is of another type. Opening or taking the patient returns an error text
 * through an out parameter, and a non-empty text is shown as a message box on the clicked button.
 * Accept calls the model with no input, while reject sends the reason box text with surrounding
 * whitespace trimmed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using CxControls;

namespace EBooking.UserControls
{
    /// <summary>
    /// Interaction logic for ClickDocAppForApprovalDetailUc.xaml
    /// </summary>
    public partial class ClickDocAppForApprovalDetailUc : UserControl
    {
        public ClickDocAppForApprovalDetailUc()
        {
            InitializeComponent();
        }

        private void OpenPatient_Click(object sender, RoutedEventArgs args)
        {
            if (DataContext is ClickDocAppForApprovalDetailModel model)
            {
                model.PatientOpenForCurrentClickDocAppForApproval(out string errorText);

                if (!string.IsNullOrEmpty(errorText))
                    openPatientBt._ShowAsMessageBox("Informace", errorText, new[] { CxButton.OK }, CxMessageIcons.Help);
            }
        }

        private void TakePatient_Click(object sender, RoutedEventArgs args)
        {
            if (DataContext is ClickDocAppForApprovalDetailModel model)
            {
                model.PatientTakeForCurrentClickDocAppForApproval(out string errorText);

                if (!string.IsNullOrEmpty(errorText))
                    takePatientBt._ShowAsMessageBox("Informace", errorText, new[] { CxButton.OK }, CxMessageIcons.Help);
            }
        }

        private void AcceptApp_Click(object sender, RoutedEventArgs args)
        {
            if (DataContext is ClickDocAppForApprovalDetailModel model)
            {
                model.AcceptCurrentClickDocAppForApproval();
            }
        }

        private void RejectApp_Click(object sender, RoutedEventArgs args)
        {
            if (DataContext is ClickDocAppForApprovalDetailModel model)
            {
                // Whitespace-only input becomes an empty reason.
                var note = ReasonTxt.Text.Trim();
                model.RejectCurrentClickDocAppForApproval(note);
            }
        }
    }
}
