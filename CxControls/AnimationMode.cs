namespace CxControls
{
    /// <summary>
    /// Open/close animation of a CxWindow. allSlow fades like Fade.
    /// </summary>
    public enum AnimationMode
    {
        None = 0,
        SlideFromLeft,
        SlideFromRight,
        SlideFromBottom,
        Fade,
        Expanding,
        TOPFROMBUTTON,
        mouse_center,
        Background,
        allSlow,
    }
}
