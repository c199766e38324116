/*
 * Pairs a value with its display text and an optional UI element that presents it. When only one
 * of value and text is given, the other is filled from it.
 */
namespace CxControls
{
    [System.ComponentModel.DefaultProperty("Text")]
    public class IoEnumItem
    {
        public IoEnumItem()
        {
            Value = null;
            Text = null;
        }
        /// <summary>
        /// Null text becomes empty, and empty text takes value.ToString(). So IoEnumItem(5, null)
        /// gets Text "5", and IoEnumItem(null, "A") gets Value "A" through the Text setter.
        /// </summary>
        public IoEnumItem(object value, string text)
            : this()
        {
            this.Value = value;
            if (text == null)
                text = "";
            if (text == "" && value != null)
                text = value.ToString();
            Text = text;
        }

        public IoEnumItem(object value, string text, System.Windows.UIElement presenter)
            : this(value, text)
        {
            this.Value = value;
            if (!string.IsNullOrEmpty(text))
                this.Text = text;
            this.Presenter = presenter;
        }

        private System.Windows.UIElement _presenter;
        public System.Windows.UIElement Presenter
        {
            get { return _presenter; }
            set { _presenter = value; }
        }

        private string _text;
        public string Text
        {
            get { return _text; }
            // Text also fills Value while Value is still null, so an item built from text alone
            // returns the text as its value.
            set
            {
                _text = value;
                if (_value == null)
                    _value = value;
            }
        }

        private object _value;
        public object Value
        {
            get { return _value; }
            set { _value = value; }
        }
    }
}
