namespace CxControls.Themes
{
    /// <summary>
    /// Colour themes of the controls (CxDatePicker.SwitchTheme).
    /// </summary>
    public static class ThemeNames
    {
        public enum ThemeNameEnum
        {
            DarkDefault = 0,
            Light,
        }
    }
}
