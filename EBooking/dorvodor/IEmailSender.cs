/*
 * Sends one Email; the implementation decides how it is delivered.
 */
namespace dorvodor
{
    public interface IEmailSender
    {
        void SendEmail(Email email);
    }
}
