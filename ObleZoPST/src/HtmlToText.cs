/*
 * Turns HTML into plain text by removing comments and invisible blocks, then tags, decoding
 * entities and tidying line breaks.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace ObleZo
{
    // Plain text of an HTML body, for PST contacts, appointments and tasks.
    public class HtmlToText
    {
        public string Convert(string sHtml)
        {
            if (string.IsNullOrEmpty(sHtml))
                return "";
            string s = Regex.Replace(sHtml, @"<!--.*?-->|<(script|style|head|title)\b[^>]*>.*?</\1\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            // Whitespace is collapsed before the block-closing tags become CRLF, so newlines in
            // the HTML source never survive as line breaks.
            s = Regex.Replace(s, @"\s+", " ");
            s = Regex.Replace(s, @"<(br|/p|/div|/tr|/li|/h\d|/table)\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            s = WebUtility.HtmlDecode(Regex.Replace(s, "<[^>]*>", ""));
            return Regex.Replace(s, @"[ \t]*\r\n[ \t]*", "\r\n").Trim();
        }
    }
}
