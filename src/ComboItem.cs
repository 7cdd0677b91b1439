/*
 * Holds a display text and a value, and ToString returns the text so list controls show it.
 */
using System.Windows.Forms;

namespace galneTra
{
    public class ComboItem
    {
        public string Text { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
