namespace CxControls
{
    /// <summary>
    /// Where CxTextBox shows its label: left of the field, or in the text area itself (used when the input is hidden).
    /// </summary>
    public enum LabelAlignment
    {
        Left = 0,
        TextArea,
    }
}
