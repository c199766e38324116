namespace CxControls
{
    /// <summary>
    /// Where a dialog window is placed when it opens.
    /// None: where the caller puts it (Left/Top), else centred on the owner;
    /// ScreenCenter: the centre of the owner's monitor; TargetBottom: just below the owner control.
    /// </summary>
    public enum ParkingMode
    {
        None = 0,
        ScreenCenter,
        TargetBottom,
        BestFit,
        TopLeftInOverlayed,
    }
}
