/*
 * Plain holder for one display entry: an integer id, its text, and three color strings for fill,
 * frame and text.
 */
namespace EBooking
{
    public class AppoimtmentFaceItem
    {
        public int Id { get; set; }
       
        public string Color;

        public string ColorFr;

        public string ColorTx;
       
        public string Text;


        public AppoimtmentFaceItem(int id, string color, string colorFrame , string colorText, string text)
        {
            Id = id;
            Color = color;
            ColorFr = colorFrame;
            ColorTx = colorText;
            Text = text;
        }
        public override string ToString()
        {
            // Id 5 with text "Ok" yields "5 Ok".
            return Id.ToString() + " " + Text;
        }
    }
}
