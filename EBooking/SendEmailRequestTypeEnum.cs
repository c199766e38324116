namespace EBooking
{
    public enum SendEmailRequestTypeEnum
    {
        SendEmailByApp,
        SendEmailByApps,
        SendEmailByDateRefs,

        /// <summary>
        /// Format nr. 3
        /// for Print Main Window
        /// </summary>
        SendEmailByPrintDataModels,
    }
}
