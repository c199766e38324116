/*
 * Message holder that the validators return in place of a converted value when input is rejected.
 */
namespace CxControls
{
    public class IoError
    {

        public IoError(string err)
        {
            Error = err;
        }

        public string Error { get; set; }
    }
}
