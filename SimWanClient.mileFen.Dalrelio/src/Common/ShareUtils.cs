/*
 * Builds a share link for one exam result. Templates are read from the share configuration, and
 * the title is filled with the current time, the exam title and the score, then URL-encoded. The
 * local picture is uploaded on a background thread, or an already uploaded copy is reused. The
 * caller waits at most ten seconds, and the default picture is used if no URL comes back. The
 * final image URL is the uploads server followed by the picture path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    using System.Collections;
    using System.Threading;

    /// <summary>
    /// 分享工具类
    /// </summary>
    public class ShareUtils
    {
        /// <summary>
        /// 获取分享地址
        /// </summary>
        /// <param name="shareType">分享类型</param>
        /// <param name="userName">账户名</param>
        /// <param name="score">分数</param>
        /// <param name="picLocalPath">上传图片的绝对路径</param>
        /// <returns></returns>
        public static string GetShareUrl(EnumShare shareType, string userName, string date, string recordId, string score, string picLocalPath,
            string examTitle)
        {
            // The per-type template takes {0} the encoded title, {1} the share URL and {2} the
            // image URL.
            string shareUrl = CommHelper.ReadShareConfig("shareInfo", shareType.ToString());
            string curShareUrl = CommHelper.ReadShareConfig("shareInfo", "ShareUrl");
            string shareTitle = string.Format(
                CommHelper.ReadShareConfig("shareInfo", "ShareTitle"),
                DateTime.Now.ToString(),
                examTitle,
                score);
            shareTitle = System.Web.HttpUtility.UrlEncode(shareTitle);
            string imgUrl =UploadImg(userName, date, recordId, picLocalPath);
            // QQZone shares toggle a trailing slash. Starting from "//", the first QQZone share
            // gets "url/" and sets the flag to "/", the second gets a plain "url" and sets it back
            // to "//", and so on. Any other share type resets the flag to "//".
            if (shareType == EnumShare.QQZone && "//".Equals(GlobalVar.QQZoneShare))
            {
                curShareUrl = string.Format("{0}/", curShareUrl);
                GlobalVar.QQZoneShare = "/";
            }
            else
            {
                GlobalVar.QQZoneShare = "//";
            }

            return string.Format(shareUrl, shareTitle, curShareUrl, imgUrl);
        }

        /// <summary>
        /// Shared by every UploadImg call; it is reset before each upload and waited on afterwards.
        /// </summary>
        private static ManualResetEvent _waitEvent = new ManualResetEvent(false);

        private static IDictionary<string, string> _dictConfig = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static string UploadImg(string userName, string date, string recordId, string picPath)
        {

            string picUrl = string.Empty;
            Dictionary<string, string> parms = new Dictionary<string, string>();
            // The server-side name always comes from recordId with ".gif", whatever the local
            // file's format. The same parms go to both the existence check and the upload.
            string fileName = string.Format("{0}.gif", recordId);
            parms.Add("date", date);
            parms.Add("userName", userName);
            parms.Add("fileName", fileName);
            Dictionary<string, SimUtils.FileItem> fileItems = new Dictionary<string, SimUtils.FileItem>();
            // A missing local file skips both the check and the upload, which leads straight to
            // the default picture.
            if (File.Exists(picPath))
            {
                try
                {
                    SimUtils.FileItem item = new SimUtils.FileItem(picPath);
                    fileItems.Add(fileName, item);
                }
                catch (Exception ex)
                {
                    // A failed FileItem is only logged; the thread still runs, with no file
                    // attached.
                    ClientLog.Log.Error("ShareUtils::UploadImg", ex);
                }

                _waitEvent.Reset();
                Thread thread = new Thread(
                    () =>
                        {
                            try
                            {
                                // Asks the server first. When the image already exists, its URL is
                                // reused and the upload is skipped; finally still sets the event.
                                Hashtable isImgExist = CommHelper.IsImgExist(parms, null);
                                if (isImgExist["IsExist"] != null && (bool)isImgExist["IsExist"])
                                {
                                    picUrl = isImgExist["picUrl"].ToString();
                                    return;
                                }

                                Hashtable result = CommHelper.UploadImg(parms, fileItems);
                                if (result["result"] != null && (bool)result["result"])
                                {
                                    picUrl = result["picUrl"].ToString();
                                }
                            }
                            catch (Exception ex)
                            {
                                ClientLog.Log.Error("ShareUtils::UploadImg thread wrong", ex);
                            }
                            finally
                            {
                                _waitEvent.Set();
                            }
                        });

                thread.IsBackground = true;
                thread.Start();
                // Waits up to 10000 ms, then aborts the thread whether or not it has finished. On
                // timeout picUrl is usually still empty.
                _waitEvent.WaitOne(10000);
                thread.Abort();
            }

            if (string.IsNullOrEmpty(picUrl))
            {
                // For example, with a product name "P" this becomes
                // "/uploads/uploadShare/P/default.jpg".
                picUrl = string.Format(@"/uploads/uploadShare/{0}/default.jpg", ProductInfo.ProductName);
                ClientLog.Log.InfoFormat("ShareUtils::UploadImg:Shared used the defaut picture");
            }

            // The picture path is expected to be relative, because it is appended directly to the
            // "uploads" server address.
            return string.Format("{0}{1}", CommHelper.ReadAppConfigServer("uploads"), picUrl);
        }
    }
}
