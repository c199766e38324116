/*
 * Invokes a named SDK function on string input; it returns an int and an output string.
 */
namespace EBookingServer.sdkassist
{
    public interface ISdkInvokeWebPost
    {
        int InvokeSdkCall(string function, string input, out string output);
        string VxInstitutionUid { get; }
    }
}
