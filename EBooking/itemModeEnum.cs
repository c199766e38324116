namespace EBooking
{
    public enum itemModeEnum
    {
        #region Constants

        PIN,

        /// <summary>
        /// Definice jen rádiem
        /// </summary>
        RADIO,

        /// <summary>
        /// Definice jen žádána
        /// </summary>
        REQUESTED

        #endregion
    }
}
