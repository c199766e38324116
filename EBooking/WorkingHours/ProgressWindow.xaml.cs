/*
 * A window that shows progress for the IProgressBarModel in its DataContext. It closes when the
 * embedded control's OK button is clicked or when the model raises TaskFinished with
 * CloseAfterFinish set. Alt+F4 and Escape are swallowed, leaving those two paths as the shown ways
 * to close it.
 */
namespace EBooking.WorkingHours;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using CxControls;
using CxLibrary;
using System.Windows.Threading;

/// <summary>
/// Interaction logic for ProgressWindow.xaml
/// </summary>
public partial class ProgressWindow : Window
{
    public ProgressWindow()
    {
        InitializeComponent();

        this.progressCntl.okButton.Click += this.okButton_Click;

        DataContextChanged += (sender, e) =>
        {
            // Each model that becomes the DataContext is subscribed after the change, at Normal
            // priority.
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                var model = DataContext as IProgressBarModel;
                if (model != null)
                {
                    model.TaskFinished += this.model_TaskFinished;
                }
            }));
        };
    }

    private void model_TaskFinished(object sender, EventArgs e)
    {
        var model = DataContext as IProgressBarModel;
        // When CloseAfterFinish is not true the window stays open after the task ends, until OK is
        // clicked.
        if (model != null && model.CloseAfterFinish == true)
        {
            Close();
        }
    }

    private void okButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        Close();
    }
    private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        // Alt+F4 arrives as Key.System with F4 in SystemKey, and it is marked handled together
        // with Escape.
        if (e.Key == Key.System && e.SystemKey == Key.F4)
        {
            e.Handled = true;
        }
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
        }
    }
}
