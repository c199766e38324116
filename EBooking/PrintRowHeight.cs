/*
 * Pairs a display text with an integer row limit; ToString returns the text, so list controls show
 * it.
 */
namespace EBooking
{
    public class PrintRowHeight
    {
        public PrintRowHeight(string text, int value)
        {
            this.Text = text;
            this.Value = value;
        }

        public string Text { get; set; }

        public int Value { get; set; }

        public override string ToString()
        {
            return this.Text;
        }
    }
}
