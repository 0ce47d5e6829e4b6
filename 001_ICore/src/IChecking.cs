/*
 * Static string helpers in three groups: regex or parse checks that answer true/false, parsers
 * that fall back to 0 or a caller's default, and transforms that trim, truncate, quote-strip,
 * encode, hash or turn text into HTML. Most methods first map null or whitespace-only input to an
 * empty string, zero or false. Some methods have no guard and throw on null: IsEmail, IsMobile,
 * IsUserStr, StrHtmlToEmpty, StrSingleEmpty, StrToRed and StrToA. StrTitle measures width with
 * StrLength, so its limit is counted in bytes of the default encoding, not in characters. Escape
 * and UnEscape form a pair, and IUper uses them to pass file paths in URLs.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Security;


namespace ICore
{
    /// <summary>
    /// IsUserStr is the only instance method, so callers need an object only for it; every other
    /// member is static.
    /// </summary>
    public class IChecking
    {
        /// <summary>
        /// 判断字符串只能是以,分割的数字字符串:成功true/失败false
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsInts(string s)
        {
            // Regex.Match throws on null, so blank input is turned away here and answers false.
            if (s == null || s.Trim() == string.Empty)
            {
                return false;
            }
            // The first number may be any length, but each number after a comma has 1 to 10
            // digits. No spaces, signs or empty items are allowed. For example "1,23,456" matches,
            // while "1,,2", "1, 2" and "5," do not.
            Regex reg1 = new Regex(@"^[0-9][0-9]*([,][0-9]{1,10})*$");
            return reg1.Match(s).Success;
        }

        /// <summary>
        /// 是否Email验证:成功true/失败false
        /// </summary>
        /// <param name="strIn"></param>
        /// <returns></returns>
        public static bool IsEmail(string strIn)
        {
            return Regex.IsMatch(strIn, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
        }

        /// <summary>
        /// 检验字符是否为手机，验证对象必须是13或15开头的十一位数字:正确true/错误false
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsMobile(string s)
        {
            // Exactly 11 digits are required. The number is "13" plus nine digits, or "15" plus
            // one of 3, 6, 8, 9 and eight digits. So "15312345678" passes and "15012345678" fails.
            return Regex.IsMatch(s, @"^(13\d{9}|15[3689]\d{8})$");
        }

        /// <summary>
        /// 检验输入的日期是否合法:成功true/失败false 格式"1998-8-7   1998-08-07 "
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static bool IsDate(string s)
        {
            DateTime date;
            // Any text that DateTime.TryParse accepts under the current culture counts, not only
            // the two formats shown. Null, empty or unparsable text gives false.
            if (DateTime.TryParse(s, out date))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 是否为字母、数字、下划线和减号组成的字符串
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public Boolean IsUserStr(String str)
        {
            // An empty string is rejected here; a null string throws NullReferenceException when
            // its Length is read.
            if (str.Length < 1)
            {
                return false;
            }
            else
            {
                // The allowed set is ASCII letters, digits, underscore and hyphen. Each character
                // is looked up on its own, and the first one outside the set returns false.
                string validStr = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ_-0123456789";
                for (int i = 0; i < str.Length; i++)
                {
                    if (validStr.IndexOf(str.Substring(i, 1)) < 0)
                    {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// 字符串转整数
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int IntParse(string s)
        {
            // Blank input gives 0 without trying to parse.
            if (s == null || s.Trim() == string.Empty)
            {
                return 0;
            } 
            int i = 0;
            // TryParse leaves i at 0 on failure, so "abc" or an out-of-range "3000000000" also
            // returns 0. Such input can't be told apart from a real "0".
            int.TryParse(s, out i);
            return i;
        }

        /// <summary>
        /// 字符串转整数,指定数字
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int IntParse(string s, int v)
        {
            // Unlike the one-argument overload, both blank and unparsable input return the
            // caller's default. For example IntParse("x", -1) returns -1.
            if (s == null || s.Trim() == string.Empty)
            {
                return v;
            }
            int i = 0;
            if (!int.TryParse(s, out i))
            {
                return v;
            }
            return i;
        }

        /// <summary>
        /// 字符串转浮点
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static float FloatParse(string s)
        {
            if (s == null || s.Trim() == string.Empty)
            {
                return 0;
            }
            float i = 0;
            // This follows the same rules as IntParse: blank or unparsable text gives 0, and
            // parsing uses the current culture.
            float.TryParse(s, out i);
            return i;
        }

        /// <summary>
        /// 字符串转空
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StrToEmpty(string s)
        {
            // A limit of 0 means no truncation.
            return StrToEmpty(s, 0);
        }

        /// <summary>
        /// 字符串转空
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StrToEmpty(string s, int l)
        {
            if (s == null || s.Trim() == string.Empty)
            {
                return string.Empty;
            }
            s = s.Trim();
            // The text is trimmed first and cut to l characters only when l is positive. Single
            // quotes are removed after the cut, so the result can be shorter than l. For example "
            // it's ok " with l = 4 trims to "it's ok", is cut to "it's", and returns "its".
            if (l > 0 && s.Length > l)
            {
                s = s.Substring(0, l);
            }
            return s.Replace("'", "");
        }

        /// <summary>
        /// 字符串转Html
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StrToHtml(string s)
        {
            if (s == null || s.Trim() == string.Empty)
            {
                return string.Empty;
            }
            s = s.Trim();
            // After trimming, only single and double quotes change; they become the numeric
            // references &#39 and &#34 with no closing semicolon. Angle brackets and ampersands
            // are left as they are.
            return s.Replace("'", "&#39").Replace("\"", "&#34");
        }

        /// <summary>
        /// 字符串转Md5
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StrToMd5(string str)
        {
            // HashPasswordForStoringInConfigFile returns the 32-character uppercase hex MD5
            // digest. Characters 8 to 23 are kept and lowercased, which gives a 16-character
            // middle slice of the digest.
            return FormsAuthentication.HashPasswordForStoringInConfigFile(str, "MD5").Substring(8, 16).ToLower();
        }

        /// <summary>
        /// 字符串编码
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StrToUrl(string s)
        {
            if (s == null || s.Trim() == string.Empty)
            {
                return string.Empty;
            }
            // GB2312 is used, so a Chinese character becomes two %XX bytes. Text encoded here must
            // be decoded with StrUrlDecode, which uses the same encoding.
            return System.Web.HttpUtility.UrlEncode(s, System.Text.Encoding.GetEncoding("GB2312"));
        }

        /// <summary>
        /// 字符串解码
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StrUrlDecode(string s)
        {
            if (s == null || s.Trim() == string.Empty)
            {
                return string.Empty;
            }
            // This must be paired with StrToUrl. UnEscape decodes with UrlDecode's default
            // encoding instead, so the two decoders don't give the same text for non-ASCII %XX
            // bytes.
            return System.Web.HttpUtility.UrlDecode(s, System.Text.Encoding.GetEncoding("GB2312"));
        }

        /// <summary>
        /// 字符串长度
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static int StrLength(string s)
        {
            // Encoding.Default is the system ANSI code page. On a double-byte code page a CJK
            // character counts 2 and an ASCII letter counts 1. Whitespace-only text returns 0 here
            // even though it has bytes.
            if (s == null || s.Trim() == string.Empty)
            {
                return 0;
            }
            else
                return System.Text.Encoding.Default.GetByteCount(s);
        }

        /// <summary>
        /// 字符串转空HTML
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string StrHtmlToEmpty(string s)
        {
            // <br>, <BR> and "<br" followed by spaces become newlines first. "<br/>" and "<br />"
            // don't match this pattern, so the next pattern removes them and no newline is left.
            Regex reg1 = new Regex(@"<br +?>|<BR>|<br>");
            s = reg1.Replace(s, "\n");
            // The lazy match removes each tag up to its first ">". No null check is made.
            reg1 = new Regex(@"<.+?>");
            return reg1.Replace(s, string.Empty);
        }

        /// <summary>
        /// 字符串过滤js脚本
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StrFilterScript(string str)
        {
            if (str == null || str.Length <= 0)
            {
                return string.Empty;
            }
            // Singleline lets "." cross newlines, so multi-line script blocks go. The lazy match
            // ends each removal at the first "/script>" after the opening tag, and text between
            // blocks is kept.
            return Regex.Replace(str, @"<script.+?/script>", string.Empty, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>
        /// 字符串过滤word   html 标签
        /// </summary>
        /// <param name="html"></param>
        /// <returns></returns>
        public static string StrFilterWord(string html)
        {
            if (html == null || html.Length <= 0)
            {
                return string.Empty;
            }
            // The patterns run in order and each removes its matches completely. They cover
            // comments, title elements, unquoted class values, single-quoted style attributes, the
            // listed Word and formatting tags (meta, link, o: tags, style, font, strong, st tags,
            // head, html, body, span, "<![" tags), runs of tags wrapped around a single space, v:
            // attributes, and repeated "\n\r" pairs. As an example of the tag-run pattern, "<p><b>
            // </b></p>" is removed whole.
            StringCollection sc = new StringCollection();
            sc.Add(@"<!--(\w|\W)+?-->");
            sc.Add(@"<title>(\w|\W)+?</title>");
            sc.Add(@"\s?class=\w+");
            sc.Add(@"\s+style='[^']+'");
            sc.Add(@"<(meta|link|/?o:|/?style|/?font|/?strong|/?st\d|/?head|/?html|body|/?body|/?span|!\[)[^>]*?>");
            sc.Add(@"(<[^>]+>)+ (</\w+>)+");
            sc.Add(@"\s+v:\w+=""[^""]+""");
            sc.Add(@"(\n\r){2,}");
            foreach (string sc1 in sc)
            {
                html = Regex.Replace(html, sc1, "", RegexOptions.IgnoreCase);
            }
            return html;
        }

        /// <summary>
        /// 字符串获取左边固定长度
        /// </summary>
        /// <param name="str"></param>
        /// <param name="l"></param>
        /// <returns></returns>
        public static string StrGetLeft(string str, int l)
        {
            if (str == null || str.Length <= 0)
            {
                return string.Empty;
            }
            // Only the text before the first space is kept, then it is cut to l characters when l
            // is positive. For example ("abc def", 2) gives "ab".
            string ss = str.Split(' ')[0];
            if (l > 0 && ss.Length > l)
            {
                ss = ss.Substring(0, l);
            }
            return ss;
        }

        /// <summary>
        /// 截取2位IP
        /// </summary>
        /// <param name="ip"></param>
        /// <returns></returns>
        public static string StrToIp(string ip)
        {
            if (ip == null || string.IsNullOrEmpty(ip) || ip.IndexOf('.') <= 0)
            {
                return string.Empty;
            }
            return ip.Substring(0, ip.LastIndexOf('.')) + ".*";
        }

        /// <summary>
        /// 字符串限定显示长度
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <returns></returns>
        public static string StrTitle(string str, int len)
        {
            if (str == null || str.Length <= 0)
            {
                return string.Empty;
            }
            // len is doubled so it counts default-encoding bytes. A string shorter than that is
            // returned whole inside a font tag whose title holds the full text.
            len = len * 2;
            if (StrLength(str) < len)
            {
                return "<font title=\"" + str + "\">" + str + "</font>";
            }
            int a = 1;
            string b = string.Empty;
            // Up to len characters are appended one at a time, and the byte count is measured
            // again after each one. The loop stops once that count plus 2 passes len, and the
            // character that crossed the limit stays in b. For example, with len 4 (8 bytes) and
            // "abcdefghij", "abcdefg" reaches 7 bytes, 7+2 > 8, and b is "abcdefg".
            foreach (char c in str.ToCharArray(0, Math.Min(len, str.Length)))
            {
                b += c;
                a = StrLength(b);
                if (a + 2 > len)
                {
                    break;
                }
            }
            return "<font title=\"" + str + "\">" + b + "</font>";
        }

        /// <summary>
        /// 字符串压缩中间空格
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StrSingleEmpty(string str)
        {
            // A run of ASCII spaces or a run of full-width spaces each becomes one ASCII space. A
            // mixed run, such as a space followed by a full-width space, gives two spaces because
            // each alternative matches on its own.
            Regex reg1 = new Regex(" +|　+");
            return reg1.Replace(str, " ");
        }

        /// <summary>
        /// 字符串变红
        /// </summary>
        /// <param name="str"></param>
        /// <param name="len"></param>
        /// <param name="keys"></param>
        /// <returns></returns>
        public static string StrToRed(string str, int len, string[] keys)
        {
            // Every occurrence of each keyword is wrapped in red markup before any length check.
            // Replace is ordinal and case-sensitive, and an empty keyword makes it throw
            // ArgumentException.
            foreach (string k in keys)
            {
                str = str.Replace(k, "<font color='#FF0000'>" + k + "</font>");
            }
            // This check runs on the marked-up text, so the inserted tags count toward len.
            if (str.Length < len)
            {
                return str;
            }
            string newstr = string.Empty;
            // nn is the half-width of the excerpt around each highlight: len is shared among the
            // keywords and then halved. For example len 200 with 2 keys gives nn = 50. nn also
            // caps the loop at nn-1 excerpts.
            int nn = len / Math.Max(keys.Length, 1) / 2;
            int aa = -1;
            int bb = 0;
            int ee = 0;
            int ff = 0;
            for (int i = 1; i < nn; i++)
            {
                // Each pass finds the next highlight after the previous one. It takes from nn
                // characters before it, but not earlier than the previous excerpt's end ee, to nn
                // after it, and appends that slice after " ... ". With nn 50 and highlights at 30
                // and 70, the slices are 0..80 and then 80..120.
                aa = str.IndexOf("<font color='#FF0000'>", aa + 1);
                if (aa < 0)
                {
                    break;
                }
                bb = aa - nn;
                if (bb < 0)
                {
                    bb = 0;
                }
                if (bb < ee)
                {
                    bb = ee;
                }
                ee = ff = aa + nn;
                if (ff > str.Length)
                {
                    ff = str.Length;
                }
                newstr = newstr + " ... " + str.Substring(bb, ff - bb);
            }
            // If text remains past ff, newstr is padded with the following text up to len
            // characters and " ..." is added. When no highlight was found, ff is 0, so the first
            // len characters are returned with " ...".
            if (ff < str.Length)
            {
                if (newstr.Length < len)
                {
                    bb = len - newstr.Length;
                    if (bb + ff <= str.Length)
                    {
                        newstr = newstr + str.Substring(ff, bb) + " ...";
                    }
                    else
                        newstr += str.Substring(ff);
                }
                else newstr += " ...";
            }
            return newstr;
        }

        /// <summary>
        /// 字符串进行html转URL转码
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string StrToA(string str)
        {
            Regex reg = new Regex(@"(?<href>http[^( |　)]+)", RegexOptions.IgnoreCase);
            Regex reg1 = new Regex(@"(?<href>www.[^( |　)]+)", RegexOptions.IgnoreCase);
            string html;
            if (reg.IsMatch(str))
            {
                html = reg.Replace(str, "<a href=\"${href}\" target='_blank'>${href}</a>");
            }
            else
            {
                html = reg1.Replace(str, "<a href=\"http://${href}\" target='_blank'>${href}</a>");
            }
            return html;
        }

        /// <summary>
        /// 编码
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string Escape(string s)
        {
            // UrlEncodeUnicode writes non-ASCII characters as %uXXXX, which UnEscape's UrlDecode
            // reads back.
            if (s == null || s == "")
                return string.Empty;
            else
                return System.Web.HttpUtility.UrlEncodeUnicode(s);
        }

        /// <summary>
        /// 解码
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string UnEscape(string s)
        {
            // UrlDecode uses its default encoding, not GB2312, so this is not interchangeable with
            // StrUrlDecode.
            if (s == null || s == "")
                return string.Empty;
            else
                return System.Web.HttpUtility.UrlDecode(s);
        }
    }
}
