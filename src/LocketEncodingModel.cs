/*
 * The text encodings the viewer offers for a text file. Each item is a name that
 * Encoding.GetEncoding accepts; the Unicode ones are spelled as Encoding.BodyName gives them, so
 * the encoding detected for a file compares equal to its item.
 */
using System.Collections.ObjectModel;

namespace LOCKet
{
    public class LocketEncodingModel : ObservableCollection<string>
    {
        public LocketEncodingModel()
        {
            Add("utf-8");
            Add("utf-16");
            Add("utf-32");
            Add("utf-7");
            Add("us-ascii");
            Add("gb2312");
            Add("big5");
            Add("shift_jis");
            Add("iso-8859-1");
        }
    }
}
