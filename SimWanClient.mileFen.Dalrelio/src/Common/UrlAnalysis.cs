/*
 * Pulls one named value out of a URL's query string. GetURlValue is the entry that tolerates
 * errors: it calls GetValue, which parses the URL with Uri and splits its Query into a
 * case-insensitive NameValueCollection. Each key and value is URL-decoded with MyUrlDeCode on the
 * way in. An exception anywhere on that path is logged and turned into "". A key that is simply
 * absent yields null instead.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using static SimWanClient.mileFen.Dalrelio.Common.ClientLog;
using System.Windows.Controls;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    //URL解析工具类,扩展方法
    public static class UrlAnalysis
    {
        //扩展方法
        public static string GetURlValue(this string url, string key)
        {
            // This "" is only returned when parsing throws. A missing key returns the collection's
            // null from GetValue.
            string result = "";
            try
            {
                result = GetValue(url, key);
            }
            catch (Exception er)
            {
                Log.ErrorFormat("UrlAnalysis::GetURLValue :{0}", er);
                return result;
            }
            return result;
        }

        public static string GetValue(string url, string key)
        {
            // The Uri constructor throws for a null, relative or badly formed URL. Only
            // GetURlValue catches that.
            Uri uri = new Uri(url);
            string myQuery = uri.Query;
            NameValueCollection values = GetQueryString(myQuery);
            return values[key];
        }

        public static NameValueCollection GetQueryString(string queryString)
        {
            // Always passes UTF-8 and isEncoded true, so MyUrlDeCode's encoding-guessing branch is
            // never reached through this overload.
            return GetQueryString(queryString, Encoding.UTF8, true);
        }

        public static NameValueCollection GetQueryString(string queryString, Encoding encoding, bool isEncoded)
        {
            // Every '?' is removed, not just the leading one, so a '?' inside a value disappears
            // too.
            queryString = queryString.Replace("?", "");
            // Keys are matched without regard to case, and the indexer set replaces an existing
            // value. For "A=1&a=2", key "a" ends up as "2".
            NameValueCollection result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrEmpty(queryString))
            {
                int count = queryString.Length;
                // The inner loop stops on '&' and leaves i there. The for-loop's i++ then moves
                // past it to the start of the next pair.
                for (int i = 0; i < count; i++)
                {
                    int startIndex = i;
                    // Only the first '=' is kept, so "a=b=c" gives key "a" and value "b=c".
                    int index = -1;
                    while (i < count)
                    {
                        char item = queryString[i];
                        if (item == '=')
                        {
                            if (index < 0)
                            {
                                index = i;
                            }
                        }
                        else if (item == '&')
                        {
                            break;
                        }
                        i++;
                    }
                    string key = null;
                    string value = null;
                    if (index >= 0)
                    {
                        key = queryString.Substring(startIndex, index - startIndex);
                        // For "x=12&", startIndex is 0, index is 1 and i stops at 4. That gives
                        // Substring(2, 2), which is "12".
                        value = queryString.Substring(index + 1, (i - index) - 1);
                    }
                    else
                    {
                        // A segment with no '=' becomes a key with a null value. For example,
                        // "flag" gives key "flag" and value null.
                        key = queryString.Substring(startIndex, i - startIndex);
                    }
                    if (isEncoded)
                    {
                        result[MyUrlDeCode(key, encoding)] = MyUrlDeCode(value, encoding);
                    }
                    else
                    {
                        result[key] = value;
                    }
                    // A trailing '&' adds an empty entry; the last key keeps its value.
                    if ((i == (count - 1)) && (queryString[i] == '&'))
                    {
                        result[null] = string.Empty;
                    }
                }
            }
            return result;
        }

        public static string MyUrlDeCode(string str, Encoding encoding)
        {
            string decodeStr;
            // With no encoding given, the code guesses between UTF-8 and gb2312. It decodes the
            // upper-cased input as UTF-8, re-encodes the result and upper-cases it. If that round
            // trip equals the original str, UTF-8 is used; otherwise gb2312. The comparison is
            // against str as passed, so input with lower-case escapes does not match and falls to
            // gb2312.
            if (encoding == null)
            {
                Encoding utf8 = Encoding.UTF8;
                //首先用utf-8进行解码
                decodeStr = System.Web.HttpUtility.UrlDecode(str.ToUpper(), utf8);
                //将已经解码的字符再次进行编码
                string encodeStr = System.Web.HttpUtility.UrlEncode(decodeStr, utf8).ToUpper();
                if (str == encodeStr)
                    encoding = Encoding.UTF8;
                else
                    encoding = Encoding.GetEncoding("gb2312");
            }
            return System.Web.HttpUtility.UrlDecode(str, encoding);
        }
    }
}
