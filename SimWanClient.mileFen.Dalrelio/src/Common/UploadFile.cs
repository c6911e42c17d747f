/*
 * Sends form data to a URL and returns the server's JSON reply as a Hashtable. Requests without
 * files go through WebUtils.DoPost. With files, UploadNoThread writes a multipart/form-data body
 * by hand into the request stream. Upload first has AbortUpload cancel any earlier thread and
 * unanswered request, then runs the same work on a background thread and discards the result. The
 * single shared instance keeps the request in flight in _request, so AbortUpload can reach it from
 * another thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;
using System.Text;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class UploadFile
    {
        private static readonly object Locker = new object();
        private static readonly  SimUtils.WebUtils WebHandler = new SimUtils.WebUtils();

        private static UploadFile _uploader;
        /// <summary>
        /// 请求类
        /// </summary>
        private HttpWebRequest _request = null;
        /// <summary>
        /// 上传线程
        /// </summary>
        private Thread _uploadThread = null;

        private UploadFile()
        {

        }

        /// <summary>
        /// The lock makes concurrent first calls share one instance.
        /// </summary>
        public static UploadFile GetInstance()
        {
            lock (Locker)
            {
                if (_uploader == null)
                {
                    _uploader = new UploadFile();
                }
                return _uploader;
            }
        }

        /// <summary>
        /// 终止上传
        /// </summary>
        public void AbortUpload()
        {
            // Failures are caught and logged at Info level, not rethrown to the caller.
            try
            {
                if (_uploadThread!=null&&_uploadThread.IsAlive)
                {
                    this._uploadThread.Abort(); 
                }

                // A request that already has a response is left alone; an unanswered one is
                // aborted and cleared.
                if (this._request != null && !this._request.HaveResponse)
                {
                    this._request.Abort();
                    this._request = null;
                    ClientLog.Log.Info("UploadFile::AbortUpload:abort upload files success!");
                }
            }
            catch (Exception e)
            {
                ClientLog.Log.Info("UploadFile::AbortUpload:abort upload files error!", e);
            }
        }

        public void Upload(string url,IDictionary<string, string> textParams, IDictionary<string, SimUtils.FileItem> fileParams)
        {
            // Cancels the previous upload first, so _uploadThread tracks only the newest one.
            AbortUpload();

            _uploadThread= CommHelper.ThreadStart(() =>
            {                
                UploadNoThread(url, textParams, fileParams);

            });  
         
        }

        public Hashtable UploadNoThread(string url, IDictionary<string, string> textParams, IDictionary<string, SimUtils.FileItem> fileParams)
        {
            // Stays this empty table if anything below throws, because it is replaced only after a
            // reply has been parsed; callers get no exception.
            Hashtable result = new Hashtable();
            string responseText = string.Empty;
            Stream stream = null;
            try
            {
                // A null or empty file map takes the plain-post path, and the parsed reply is
                // returned at once.
                if (fileParams == null || fileParams.Count == 0)
                {
                    //只传入参数
                    responseText = UploadFile.WebHandler.DoPost(url, textParams);
                    result = SimUtils.SerializeHelper.JsonToObject<Hashtable>(responseText);
                    ClientLog.Log.Info("UploadFile::Upload:upload request with no files success!");
                    return result;
                }
                //创建用于提交的边界对象
                #region 准备表单请求数据
                string boundary = DateTime.Now.Ticks.ToString("X"); // 随机分隔线
                this._request = UploadFile.WebHandler.GetWebRequest(url, "POST");
                // The same boundary string must appear here and in every delimiter written below,
                // or the server cannot split the parts.
                this._request.ContentType = "multipart/form-data;charset=utf-8;boundary=" + boundary;

                //创建请求流数据对象
                stream = this._request.GetRequestStream();

                // For one text field and one file, the body is: item delimiter, text header and
                // value, item delimiter, file header, file bytes, and then the end delimiter. The
                // leading CRLF of each delimiter also ends the previous part's content.
                byte[] itemBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "\r\n");
                byte[] endBoundaryBytes = Encoding.UTF8.GetBytes("\r\n--" + boundary + "--\r\n");

                //组织表单参数
                string textFormat = "Content-Disposition:form-data;name=\"{0}\"\r\nContent-Type:text/plain\r\n\r\n{1}";
                // textParams is enumerated without a null check, so it must be non-null whenever
                // files are sent.
                IEnumerator<KeyValuePair<string, string>> textEnum = textParams.GetEnumerator();
                string textString;
                byte[] textBytes;
                while (textEnum.MoveNext())
                {
                    textString = string.Format(textFormat, textEnum.Current.Key, textEnum.Current.Value);
                    textBytes = Encoding.UTF8.GetBytes(textString);

                    stream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
                    stream.Write(textBytes, 0, textBytes.Length);
                }


                //组织表单文件域
                string fileFormat = "Content-Disposition:form-data;name=\"{0}\";filename=\"{1}\"\r\nContent-Type:{2}\r\n\r\n";

                IEnumerator<KeyValuePair<string, SimUtils.FileItem>> fileEnum = fileParams.GetEnumerator();
                string key;
                SimUtils.FileItem fileItem;
                string fileString;
                byte[] fileBytes;
                while (fileEnum.MoveNext())
                {
                    key = fileEnum.Current.Key;
                    fileItem = fileEnum.Current.Value;

                    fileString = string.Format(fileFormat, key, fileItem.GetFileName(), fileItem.GetMimeType());
                    fileBytes = Encoding.UTF8.GetBytes(fileString);


                    if (stream.CanWrite)
                    {
                        stream.Write(itemBoundaryBytes, 0, itemBoundaryBytes.Length);
                        stream.Write(fileBytes, 0, fileBytes.Length);
                    }

                    //组织文件字节流,并写入HTTP数据流
                    byte[] buffer = fileItem.GetContent();
                    stream.Write(buffer, 0, buffer.Length);
                }
                if (stream.CanWrite)
                {
                    //添加请求尾部边界标记
                    stream.Write(endBoundaryBytes, 0, endBoundaryBytes.Length);
                    stream.Close();
                }
                #endregion

                //获取响应流
                using (StreamReader reader = new StreamReader(this._request.GetResponse().GetResponseStream()))
                {
                    responseText = reader.ReadToEnd();
                }
                result = SimUtils.SerializeHelper.JsonToObject<Hashtable>(responseText);

                // Cleared after a successful reply so a later AbortUpload does not touch a
                // finished request.
                this._request = null;
                ClientLog.Log.Info("UploadFile::Upload:upload files success!");
            }
            catch (Exception e)
            {
                ClientLog.Log.Error("UploadFile::Upload:upload files error!", e);
            }
            finally
            {
                if (stream != null) stream.Close();
            }
            return result;
        }
    }
}
