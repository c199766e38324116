namespace MSQL.MLang
{
    /// <summary>
    /// Typ klíče
    /// </summary>
    public enum KeyType
    {
        /// <summary>
        /// Textový
        /// </summary>
        Text = 0,

        /// <summary>
        /// Číselný
        /// </summary>
        Number = 1
    }
}
