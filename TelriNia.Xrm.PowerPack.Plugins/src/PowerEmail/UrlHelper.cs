/*
 * Percent-encodes every character outside word characters and a fixed set of URI punctuation, and
 * decodes %XX sequences and '+' back to characters.
 */
using System;
using System.Text.RegularExpressions;


namespace TelriNia.Xrm.PowerPack.PowerEmail
{
    public class UrlHelper
    {
        public static string Encode(string str)
        {
            // Builds a negated character class in which ']' and '-' are escaped by hand so they
            // stay literal inside the brackets; \w matches Unicode letters, so non-ASCII letters
            // pass through unencoded.
            String whiteListPattern = String.Format(@"[^\w{0}]", Regex.Escape(":/?#[]@!$&'()*,;=-_~").Replace("]", @"\]").Replace("-", @"\-"));
            return Regex.Replace(str, whiteListPattern, EncodeEvaluator);
        }

        public static string EncodeEvaluator(Match match)
        {
            // '+' becomes "%20"; other characters become their UTF-16 code unit in hex with at
            // least two digits, so a space gives "%20" and '%' gives "%25".
            return match.Value == "+" ? "%20" : String.Format("%{0:X2}", Convert.ToInt32(match.Value[0]));
        }

        public static string DecodeEvaluator(Match match)
        {
            return Convert.ToChar(int.Parse(match.Value.Substring(1), System.Globalization.NumberStyles.HexNumber)).ToString();
        }

        public static string Decode(string str)
        {
            // '+' turns into a space before %XX decoding, so "a+b%2B" yields "a b+".
            return Regex.Replace(str.Replace('+', ' '), @"%[A-Fa-f\d]{2}", DecodeEvaluator);
        }
    }
}
