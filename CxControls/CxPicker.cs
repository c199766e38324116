/*
 * Provides a content container with its own theme style that calls _QuitMyWnd when Escape is
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using CxLibrary;

namespace CxControls
{
    public class CxPicker : ContentControl
    {
        static CxPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(CxPicker), new FrameworkPropertyMetadata(typeof(CxPicker)));
        }

        /// <summary>
        /// Unlike CxMessageBox, this uses the bubbling key event, so a focused child that handles
        /// Escape itself keeps it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Escape)
            {
                this._QuitMyWnd();
                e.Handled = true;
            }
        }
    }
}
