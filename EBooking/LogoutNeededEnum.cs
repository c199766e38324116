namespace EBooking
{
    public enum LogoutNeededEnum
    {
        //ano
        YES,
        //ne
        NO,
        //nevíme
        UNKNOWN,
    }
}
