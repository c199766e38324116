/*
 * Maps one user id to the user id it is redirected to.
 */
namespace cz.valvivex.com.EBooking
{
  public class UserRedirect
  {
    public string OriginalUserId;

    public string TargetUserId;
  }
}
