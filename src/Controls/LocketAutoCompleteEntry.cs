/*
 * One suggestion for LocketAutoTextBox: the text shown in the list and the keywords that the typed
 * text is matched against. With no keywords given, the display text itself is the keyword.
 */
using System.Collections.Generic;

namespace LOCKet.Controls
{
    public class LocketAutoCompleteEntry
    {
        private readonly string[] _keywordStrings;
        private readonly string _displayString;

        public LocketAutoCompleteEntry(string name, params string[] keywords)
        {
            _displayString = name;
            _keywordStrings = (keywords == null || keywords.Length == 0) ? new string[] { name } : keywords;
        }

        /// <summary>
        /// Strings whose beginning is compared with the typed text
        /// </summary>
        public IEnumerable<string> KeywordStrings
        {
            get { return _keywordStrings; }
        }

        /// <summary>
        /// The text shown in the drop-down and written into the box when chosen
        /// </summary>
        public override string ToString()
        {
            return _displayString;
        }
    }
}
