using System;

namespace CustomWPFColorPicker
{
    public delegate void SelectedColorChangedHandler(object sender, EventArgs e);

    /// <summary>
    /// How the colour dialog was left.
    /// </summary>
    public enum DialogResult
    {
        None = 0,
        OK,
        Cancel,
    }
}
