/*
 * Builds HttpWebRequests and returns the reply body as a string. DoGet appends an encoded query to
 * the URL, DoPost sends the same encoding as a form body, and the file overload of DoPost writes a
 * multipart body, falling back to the plain form when there are no files. Every path goes through
 * GetWebRequest for the shared request settings and through GetResponseAsString to read and decode
 * the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace SimUtils
{
    /// <summary>
    /// Stateless HTTP helper; transport failures and HTTP errors surface as WebException.
    /// </summary>
    public class WebUtils
    {
        public string DoPost(string url, IDictionary<string, string> parameters)
        {
            HttpWebRequest req = GetWebRequest(url, "POST");
            req.ContentType = "application/x-www-form-urlencoded;charset=utf-8";
            byte[] body = Encoding.UTF8.GetBytes(BuildQuery(parameters));
            using (Stream stream = req.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            return GetResponseAsString(req);
        }

        public string DoPost(string url, IDictionary<string, string> textParams, IDictionary<string, FileItem> fileParams)
        {
            // With a null or empty file map no multipart body is built; the text fields go out
            // url-encoded through the other overload, and null textParams then gives an empty
            // body.
            if (fileParams == null || fileParams.Count == 0)
            {
                return DoPost(url, textParams);
            }
            // The boundary is the current tick count in hexadecimal, so it changes from call to
            // call; it is used in the header here and in every delimiter below.
            string boundary = DateTime.Now.Ticks.ToString("X");
            HttpWebRequest req = GetWebRequest(url, "POST");
            req.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;
            // Each part opens with CRLF, "--", boundary, CRLF; the leading CRLF also ends the
            // previous part's content, which is written with no line break of its own.
            byte[] itemBoundary = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
            using (Stream stream = req.GetRequestStream())
            {
                if (textParams != null)
                {
                    foreach (KeyValuePair<string, string> p in textParams)
                    {
                        Write(stream, itemBoundary);
                        Write(stream, Encoding.UTF8.GetBytes(string.Format("Content-Disposition:form-data;name=\"{0}\"\r\nContent-Type:text/plain\r\n\r\n{1}", p.Key, p.Value)));
                    }
                }
                foreach (KeyValuePair<string, FileItem> f in fileParams)
                {
                    Write(stream, itemBoundary);
                    Write(stream, Encoding.UTF8.GetBytes(string.Format("Content-Disposition:form-data;name=\"{0}\";filename=\"{1}\"\r\nContent-Type:{2}\r\n\r\n", f.Key, f.Value.GetFileName(), f.Value.GetMimeType())));
                    Write(stream, f.Value.GetContent());
                }
                // The closing delimiter puts "--" after the boundary and ends the body.
                Write(stream, Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n"));
            }
            return GetResponseAsString(req);
        }

        public string DoGet(string url, IDictionary<string, string> parameters)
        {
            string query = BuildQuery(parameters);
            if (query.Length > 0)
            {
                url += (url.Contains("?") ? "&" : "?") + query;
            }
            return GetResponseAsString(GetWebRequest(url, "GET"));
        }

        public HttpWebRequest GetWebRequest(string url, string method)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
            // Turning off Expect: 100-continue sends a POST body at once instead of waiting for an
            // interim reply; the timeout is 100000 ms, that is 100 seconds.
            req.ServicePoint.Expect100Continue = false;
            req.Method = method;
            req.KeepAlive = true;
            req.UserAgent = "SimUtils";
            req.Timeout = 100000;
            return req;
        }

        private static void Write(Stream stream, byte[] bytes)
        {
            stream.Write(bytes, 0, bytes.Length);
        }

        // Fields with an empty name or value are left out.
        private static string BuildQuery(IDictionary<string, string> parameters)
        {
            StringBuilder sb = new StringBuilder();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> p in parameters)
                {
                    if (string.IsNullOrEmpty(p.Key) || string.IsNullOrEmpty(p.Value)) continue;
                    if (sb.Length > 0) sb.Append('&');
                    // Example: {a: "1", b: "", "c d": "x&y"} gives a=1&c+d=x%26y, since
                    // WebUtility.UrlEncode writes a space as "+".
                    sb.Append(WebUtility.UrlEncode(p.Key)).Append('=').Append(WebUtility.UrlEncode(p.Value));
                }
            }
            return sb.ToString();
        }

        // Decodes with the reply's charset, UTF-8 when none is given.
        private static string GetResponseAsString(HttpWebRequest req)
        {
            using (HttpWebResponse rsp = (HttpWebResponse)req.GetResponse())
            {
                Encoding encoding = Encoding.UTF8;
                string contentType = rsp.ContentType ?? "";
                int i = contentType.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    // "charset=" is 8 characters, so the name starts at i + 8; for text/html;
                    // charset="gb2312"; q the text up to the next ";" is "gb2312", and trimming
                    // quotes and spaces leaves gb2312.
                    encoding = Encoding.GetEncoding(contentType.Substring(i + 8).Split(';')[0].Trim('"', ' '));
                }
                using (StreamReader reader = new StreamReader(rsp.GetResponseStream(), encoding))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
