/*
 * Posts a data string to a named function, returning an int and handing back the response through
 * the out output.
 */
namespace EBookingServer.sdkassist
{
public interface IInvokeWebPost
	{
		int InvokeWebPost(string function, string data, out string output);
	}
}
