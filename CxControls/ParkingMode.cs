namespace CxControls
{
    /// <summary>
    /// Where a dialog window is placed when it opens.
    /// None: where the caller puts it (Left/Top), else centred on the owner;
    /// ScreenCenter: the centre of the owner's monitor; TargetBottom: just below the owner control;
    /// PointRightBottom: just below the owner control, right edges aligned; LeftTop: left of the owner
    /// control, tops aligned. The other modes centre the window on the owner's monitor.
    /// </summary>
    public enum ParkingMode
    {
        None = 0,
        ScreenCenter,
        TargetBottom,
        BestFit,
        TopLeftInOverlayed,
        LeftTop,
        PointRightBottom,
        Dislocation,
        NOLIMIT,
        TitleUpdating,
        SetInvisible,
    }
}
