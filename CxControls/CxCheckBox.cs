/*
 * Turns the labelled field CxTextBox into a toggle field. The static constructor changes its
 * defaults to hide the text input and help, use a boolean presenter and validator, and set the
 * label brushes. A left mouse press flips Value between true and false, and every change to a bool
 * Value highlights the label and recolours the presenter's check box to match.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace CxControls
{
    public class CxCheckBox : CxTextBox
    {
        static CxCheckBox()
        {
            // These overrides change only the defaults for this type; values set in markup or code
            // still take precedence.
            CxTextBox.IsInputVisibleProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata(false));
            CxTextBox.LabelAnchorProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata(LabelAlignment.TextArea));
            CxTextBox.PresenterProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata("IoPresenter_Bool"));
            CxTextBox.ValidatorProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata("IoValidator_Bool"));
            CxTextBox.HelpVisibleProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata(false));
            CxTextBox.LabelBrushProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata(Brushes.Black));
            CxTextBox.LabelBrushHilightedProperty.OverrideMetadata(typeof(CxCheckBox), new FrameworkPropertyMetadata(Brushes.White));
        }

        public CxCheckBox()
            : base()
        {
            Cursor = Cursors.Arrow;
        }

        #region Content, IsChecked - check-box names of Label and Value

        /// <summary>
        /// caption of the check box (the field's Label)
        /// </summary>
        [Category("Label")]
        public object Content
        {
            get { return Label; }
            set { Label = value; }
        }

        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool?), typeof(CxCheckBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((CxCheckBox)d).Value = e.NewValue));

        /// <summary>
        /// state of the check box (the field's Value as bool?)
        /// </summary>
        public bool? IsChecked
        {
            get { return (bool?)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        #endregion

        #region barva textu štítku v aktivním stavu LabelBrushHilighted

        /// <summary>
        /// Redeclared only to show the inherited property under the Label category; reads and
        /// writes go to the same base property.
        /// </summary>
        [Category("Label")]
        public new Brush LabelBrushHilighted
        {
            get { return base.LabelBrushHilighted; }
            set { base.LabelBrushHilighted = value; }
        }

        #endregion LabelBrushHilighted

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Base mouse handling runs only while the pointer is over the control; otherwise the
            // event is marked handled. The toggle below runs in both cases.
            if (this.IsMouseOver) base.OnMouseDown(e);
            else e.Handled = true;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // A null Value counts as off, so the first press makes it true.
                if (Value == null) Value = true;
                else
                {
                    try { Value = !(bool)Value; }
                    catch (Exception)
                    {
                        // When Value is not a bool the cast throws. String values are then
                        // compared case-insensitively, so "false" becomes true and "True" becomes
                        // false; any other value rethrows the cast exception.
                        string val = Value.ToString().ToUpper();
                        if (val == "TRUE") Value = false;
                        else if (val == "FALSE") Value = true;
                        else throw;
                    }
                }
            } 
        }

        protected override void OnValueChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            base.OnValueChanged(sender, e);
            bool isON = false;
            // Only bool values update the display; null or other values leave the label highlight
            // and the check box colour unchanged.
            if (e.NewValue is bool)
            {
                isON = (bool)e.NewValue;
                IsChecked = isON;
                this.IsHilightedLabel = isON;
                if (Presenter is IoPresenter_Bool)
                {
                    System.Windows.Controls.CheckBox cb = ((IoPresenter_Bool)Presenter).CheckBox;
                    if (isON) cb.Foreground = LabelBrushHilighted;
                    else cb.Foreground = LabelBrush;
                }
            }
        }

    }
}
