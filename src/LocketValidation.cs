/*
 * Static regex checks for digit-only text, phone numbers and passwords.
 */
using System.Text.RegularExpressions;

namespace LOCKet
{
    public class LocketValidation
    {
        public static bool onlyNumeric(string text)
        {
            Regex regex = new Regex("[^0-9]+"); //regex that matches disallowed text
            // Returns true when no non-digit character occurs, so an empty string passes.
            return !regex.IsMatch(text);
        }

        public static bool IsTelephone(string str_telephone)
        {
            return Regex.IsMatch(str_telephone, @"^(((\+86)|(86))?(13[0-9]|14[5|7]|15[0|1|2|3|5|6|7|8|9]|17[0-9]|18[0-9])\d{8})$");
        }

        public static bool IsPasswordValid(string passcode)
        {
            // Requires eight or more characters, with at least one letter and one digit;
            // "abcdefg1" passes and "abcdefgh" fails.
            return Regex.IsMatch(passcode, @"^(?=.*?[A-Za-z])(?=.*?[0-9]).{8,}$");
        }

    }
}
