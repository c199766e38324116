/*
 * A list of IoEnumItem, with constructors that build the items from plain strings, from a
 * value-to-text dictionary or from existing items.
 */
using System.Collections.Generic;

namespace CxControls
{
    public class IoEnumList : List<IoEnumItem>
    {
        public IoEnumList()
        {
        }

        /// <summary>
        /// Each string serves as both value and text.
        /// </summary>
        public IoEnumList(IEnumerable<string> list)
            : this()
        {
            foreach (string s in list)
            {
                IoEnumItem item = new IoEnumItem();
                item.Value = s;
                item.Text = s;
                base.Add(item);
            }
        }

        /// <summary>
        /// Dictionary keys become the values and their entries the texts, in the dictionary's
        /// enumeration order.
        /// </summary>
        public IoEnumList(IDictionary<object, string> dict)
            : this()
        {
            foreach (object k in dict.Keys)
            {
                IoEnumItem item = new IoEnumItem();
                item.Value = k;
                item.Text = dict[k];
                base.Add(item);
            }
        }

        /// <summary>
        /// Items are added as they are, so the same instances are shared with the source sequence.
        /// </summary>
        public IoEnumList(IEnumerable<IoEnumItem> list)
            : this()
        {
            foreach (IoEnumItem o in list)
                base.Add(o);
        }
    }
}
