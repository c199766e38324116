namespace EBooking.EServices
{
    /// <summary>
    /// Indicate, if dialog/message with recommended decision must be shown, In case
    /// of error since+until and One least one of recommended date must be set to Force
    /// <remarks>In popup is available manual check of invalid rule, with all sources as Force</remarks>
    /// </summary>
    public enum RecommendedDecitionSeverity
    {
        Normal,
        Force,
    };
}
