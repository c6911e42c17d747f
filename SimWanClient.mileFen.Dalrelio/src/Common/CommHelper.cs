/*
 * Helper routines for the client. It enforces a single running instance by handing the start
 * argument to the copy already running. It also probes the network, opens help files and web
 * addresses, loads images from disk, bytes or the web, and passes calls through to ConfigManager
 * and the UploadFile singleton. Much of its work reads or writes GlobalVar, such as the login
 * state, the client key and the process ids of the help and about viewers, which later calls
 * reuse. It also holds a process-wide key/object cache, plus extension methods for dictionaries,
 * dispatcher calls and deep cloning.
 */
using Microsoft.Win32;
using SimUtils;
using SimWanClient.mileFen.Dalrelio.CommPage;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// Static so it can also host the extension methods further down (CommInvoke, SafeAdd,
    /// DeepClone); the cache and flags it holds are shared by every caller in the process.
    /// </summary>
    public static class CommHelper
    {

        private static Thread uploadThread = null;

        /// <summary>
        /// Returns true when another instance already owns the named mutex; in that case it first
        /// brings that instance to the front and forwards the start argument to it, so the caller
        /// only needs to exit.
        /// </summary>
        public static bool CheckAppRunning()
        {
            // On the first instance the handle is kept open and never closed here, so the named
            // mutex lives as long as the process and later launches find it.
            IntPtr ptrMutex = DllImporter.CreateMutexW(0, 0, "ELPSim_mileFen_Client_Dalrelio");
            // The error code must be read straight after CreateMutexW, before any other Win32 call
            // can overwrite it.
            int lastError = DllImporter.GetLastError();
            if (lastError == DllImporter.ERROR_ALREADY_EXISTS)
            {
                DllImporter.ReleaseMutex(ptrMutex);
                HandleRunning();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the other process with the same executable name, skipping this one by Id. It stops
        /// after the first match, so at most one running copy is activated and messaged.
        /// </summary>
        private static void HandleRunning()
        {
            Process proc = Process.GetCurrentProcess();
            string processName = Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.FileName);
            Process[] runningProcess = Process.GetProcessesByName(processName);
            foreach (Process sProc in runningProcess)
            {
                if (sProc.Id != proc.Id)
                {
                    HandleRunningInstance(sProc);
                    // Example: a launch whose first argument has Action=ExperienceExam only
                    // activates the running window; any other action is sent to that window
                    // through ClientCorrespond.SendMessage.
                    if (GlobalVar.StartArg != null && GlobalVar.StartArg.Length > 0 && UrlAnalysis.GetURlValue(GlobalVar.StartArg[0], "Action") != "ExperienceExam")
                    {
                        ClientCorrespond.SendMessage(sProc.MainWindowHandle, GlobalVar.StartArg[0]);
                    }
                    break;
                }
            }

        }

        private static void HandleRunningInstance(Process proc)
        {
            // Show command 1 (normal) is followed by 9 (restore), so a minimized window is brought
            // back before SetForegroundWindow focuses it.
            DllImporter.ShowWindowAsync(proc.MainWindowHandle, 1); //显示  
            DllImporter.ShowWindowAsync(proc.MainWindowHandle, 9);
            DllImporter.SetForegroundWindow(proc.MainWindowHandle);
        }

        /// <summary>
        /// Indicate the network is available or not.
        /// </summary>
        public static bool HasNetWork
        {
            get
            {
                return hasNetWork;
            }
            set
            {
                hasNetWork = value;
                // Every assignment is logged, even when the value does not change.
                ClientLog.Log.Info("CommHelper hasnetwork = " + value);
            }
        }

        /// <summary>
        /// Starts as true, so the app counts as online until something sets HasNetWork to false.
        /// </summary>
        private static bool hasNetWork = true;

        /// <summary>
        /// Null means the question has not been decided yet, as distinct from an explicit true or
        /// false.
        /// </summary>
        private static bool? isUploadFile = null;
       
        private static bool? isSelectUpload = null;

        /// <summary>
        /// Indicate the result of the function CommHelper.IsselectUpload.
        /// </summary>
        public static bool? IsSelectUpload
        {
            get
            {
                return isSelectUpload;
            }
            set
            {
                isSelectUpload = value;
                ClientLog.Log.Info("CommHelper.IsselectUpload = " + isSelectUpload);

            }
        }

        /// <summary>
        /// Indicate the result of the function CommHelper.IsUploadFile.
        /// </summary>
        public static bool? IsUploadFile
        {
            get
            {
                return isUploadFile;
            }
            set
            {
                isUploadFile = value;
                ClientLog.Log.Info("CommHelper.isUploadFile = " + isUploadFile);
            }
        }

        /// <summary>
        /// ping 网站，用来判断网络链接是否正常
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool CheckUrl(string url)
        {
            // Starts false and becomes true only when the status text is "200" or "302"; any
            // exception is logged and the false result is returned.
            bool result = false;
            try
            {
                // Uses the system's preconfigured proxy settings; a zero handle skips the request
                // and leaves the result false.
                IntPtr hInternet = DllImporter.InternetOpenW("InetURL:/1.0", 0, null, null,
                            DllImporter.INTERNET_OPEN_TYPE_PRECONFIG);
                if (hInternet != IntPtr.Zero)
                {
                    //打开URL得到句柄
                    IntPtr hConnect = DllImporter.InternetOpenUrlW(hInternet, url, null, 0,
                                DllImporter.INTERNET_FLAG_RELOAD, 0);
                    int returnValue = 0;
                    int returnLength = 0;
                    // Twenty characters are enough for the status-code text written by
                    // HttpQueryInfoW.
                    StringBuilder builder = new StringBuilder(20);
                    DllImporter.HttpQueryInfoW(hConnect, DllImporter.HTTP_QUERY_STATUS_CODE, builder,
                        ref returnLength, ref returnValue);
                    string statusCode = builder.ToString();
                    // 302 counts as reachable because a redirect still proves the server answered.
                    result = (statusCode == "200" || statusCode == "302");
                    if (hConnect != IntPtr.Zero)
                    {
                        DllImporter.InternetCloseHandle(hConnect);
                    }
                    DllImporter.InternetCloseHandle(hInternet);
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("CheckUrl error:", ex);
            }
            ClientLog.Log.Info("Network=" + result);
            return result;
        }

        /// <summary>
        /// 判断网络
        /// </summary>
        /// <returns></returns>
        public static bool GetNetWork()
        {
            // Tries an ICMP ping first and returns true on success; otherwise the HTTP status
            // check on the upload URL decides.
            bool result = true;
            try
            {
                Ping ping = new Ping();
                PingOptions pingOp = new PingOptions();
                pingOp.DontFragment = true;
                string data = "";
                byte[] buffer = System.Text.Encoding.UTF8.GetBytes(data);
                // The timeout is in milliseconds, so a slow but working link can still fail the
                // ping and fall through to the HTTP check.
                int timeout = 120;
                PingReply pingReply = ping.Send("www.baidu.com", timeout, buffer, pingOp);
                ping.Dispose();
                if (pingReply.Status == IPStatus.Success)
                {
                    return true;
                }
                else
                {
                    result = false;
                }
                result = CheckUrl(GlobalVar.UploadUrl);
                if (result)
                {
                    return true;
                }
                return result;
            }
            catch (NotSupportedException ex)
            {
                // Ping not being supported counts as online, so the result below depends on the
                // URL check only when that check succeeds.
                result = true;
                ClientLog.Log.Error("HomewinPingnetwork-NotsupportedException", ex);
            }
            catch (PingException ex)
            {
                // Example: a PingException sets false; if the upload URL then returns 404, the
                // method returns false.
                result = false;
                ClientLog.Log.Error("HomewinPingnetwork-PingException", ex);
            }
            catch (Exception ex)
            {
                result = true;
                ClientLog.Log.Error("HomewinPingnetwork-Exception", ex);
            }

            // Reached only after an exception: a reachable upload URL overrides the fallback value
            // chosen in the catch blocks.
            bool isValidate = CheckUrl(GlobalVar.UploadUrl);
            return isValidate ? true : result;
        }

        /// <summary>
        /// 运行帮助
        /// </summary>
        public static void RunHelp()
        {
            try
            {
                // Help viewer windows run as "hh" processes. Only the one whose Id was stored in
                // HelpProcessId is reused, so a help window opened elsewhere is not mistaken for
                // this one.
                Process[] runningProcess = Process.GetProcessesByName("hh");
                foreach (Process sProc in runningProcess)
                {
                    if (sProc.Id == GlobalVar.HelpProcessId)
                    {
                        HandleRunningInstance(sProc);
                        return;
                    }
                }
                ClientLog.Log.DebugFormat("CommHelper::RunHelp : about help file={0}",ProductInfo.HelpFilePath);
                // A missing help file returns silently, with only the debug log line above.
                if (!System.IO.File.Exists(ProductInfo.HelpFilePath)) return;
                Process helpProcess = new Process();
                helpProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                helpProcess.StartInfo.FileName = ProductInfo.HelpFilePath;
                helpProcess.Start();
                // The new Id is stored so the next call activates this window instead of opening
                // another.
                GlobalVar.HelpProcessId = helpProcess.Id;
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("CommHelper::RunHelp : Open help Chm File Error:", ex);
            }
        }

        /// <summary>
        /// 运行关于我们
        /// </summary>
        public static void RunAbout()
        {
            try
            {
                // Same flow as RunHelp, but with its own stored Id, so the help and about windows
                // can be open side by side.
                Process[] runningProcess = Process.GetProcessesByName("hh");
                foreach (Process sProc in runningProcess)
                {
                    if (sProc.Id == GlobalVar.AboutProcessId)
                    {
                        HandleRunningInstance(sProc);
                        return;
                    }
                }
                ClientLog.Log.DebugFormat("CommHelper::RunAbout : about help file={0}", ProductInfo.AboutFilePath);
                if (!File.Exists(ProductInfo.AboutFilePath)) return;
                Process aboutProcess = new Process();
                aboutProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                aboutProcess.StartInfo.FileName = ProductInfo.AboutFilePath;
                aboutProcess.Start();
                GlobalVar.AboutProcessId = aboutProcess.Id;
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("CommHelper::RunAbout : Open About Chm File Error:", ex);
            }
        }

        /// <summary>
        /// 根据路经得到图像
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static BitmapImage GetImage(string file)
        {
            try
            {
                // A missing file gives null without logging; read or decode errors are logged and
                // also give null.
                if (!File.Exists(file))
                {
                    return null;
                }
                byte[] data = GetFileByte(file);
                return GetImage(data);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("CommonHelper.GetImage error:", ex);
            }
            return null;
        }


        /// <summary>
        /// 根据获取的数据得图像
        /// </summary>
        /// <param name="buffer"></param>
        /// <returns></returns>
        public static BitmapImage GetImage(byte[] buffer)
        {
            try
            {
                Stream stream = new MemoryStream();
                // Null or empty input skips decoding and returns null.
                if (buffer != null && buffer.Length > 0)
                {
                    stream.Write(buffer, 0, buffer.Length);
                    // Rewinds the stream after writing; otherwise the decoder would start reading
                    // at the end and find no data.
                    stream.Position = 0;
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.StreamSource = stream;
                    bitmapImage.EndInit();
                    return bitmapImage;
                }
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("CommonHelper.GetImage error:", ex);
            }
            return null;
        }

        /// <summary>
        /// 获取文件byte
        /// </summary>
        /// <param name="file"></param>
        /// <returns></returns>
        public static byte[] GetFileByte(string file)
        {
            // Reads the whole file into memory; a missing path gives null rather than throwing.
            if (File.Exists(file))
                return File.ReadAllBytes(file);
            return null;
        }

        /// <summary>
        /// 转换成bitmap
        /// </summary>
        /// <param name="bmp"></param>
        /// <returns></returns>
        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bmp)
        {
            // PictureUtils converts it, frees the GDI bitmap and gives null on failure.
            return PictureUtils.ToBitmapSource(bmp);
        }


        /// <summary>
        /// 使用浏览器打开url
        /// </summary>
        /// <param name="address"></param>
        public static void OpenUrlInBrowser(string address, bool shouldTransit, string view = "")
        {
            try
            {
                // When shouldTransit is set, the target address is wrapped in a link to the
                // SsoCenter address from the "linkers" config. The view, user name (empty when
                // logged out), client key and address are each URL-encoded.
                if (shouldTransit)
                {
                    string url = ReadAppConfig("linkers", "SsoCenter");
                    string userName = GlobalVar.UserInfo != null ? GlobalVar.UserInfo.UserName : "";
                    string info = string.Format("{0}?view={1}&username={2}&clientkey={3}&url={4}", url, UrlEncode(view), UrlEncode(userName), UrlEncode(GlobalVar.ClientKey), UrlEncode(address));
                    // Process.Start on a URL hands it to the shell, which opens the system's
                    // default handler.
                    System.Diagnostics.Process.Start(info);
                }
                else
                    System.Diagnostics.Process.Start(address);
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("OpenAddressInIE error", ex);
            }
        }

        public static string UrlEncode(string url)
        {
            // HttpUtility encodes a space as '+' and uses lowercase hex in percent escapes.
            return HttpUtility.UrlEncode(url);
        }

        public static string UrlDecode(string url)
        {
            return HttpUtility.UrlDecode(url);
        }

        /// <summary>
        /// 根据url地址，判断是不是客户端脚本命令
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public static bool CallClientCommand(object obj, WebBrowser browser, string url)
        {
            return true;
        }

        /// <summary>
        /// 读取远程文件
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string ReadAppConfig(string appType, string name)
        {
            // Differs from ReadShareConfig only in passing true as the third argument to
            // ConfigManager.GetAppConfig.
            return ConfigManager.GetAppConfig(appType, name, true);
        }

        public static string ReadShareConfig(string appType, string name)
        {
            return ConfigManager.GetAppConfig(appType, name, false);
        }

        /// <summary>
        /// 读取客户端的服务器配置文件
        /// </summary>
        /// <param name="appType"></param>
        /// <returns></returns>
        public static string ReadAppConfigServer(string appType)
        {
            return ConfigManager.GetAppServer(appType);
        }

        /// <summary>
        /// 读取考试的配置文件
        /// </summary>
        /// <param name="examType"></param>
        /// <returns></returns>
        public static String ReadExamSetting(string examType, string attr)
        {
            return ConfigManager.GetExamSetting(examType, attr);
        }

        /// <summary>
        /// 读取朗读题型列表说明的文件
        /// </summary>
        /// <param name="readType"></param>
        /// <returns></returns>
        public static string ReadReadTitleSetting(string readType)
        {
            return ConfigManager.GetReadTitleSetting(readType);
        }

        /// <summary>
        /// Example: 25 gives NumToCh(2)+"十"+NumToCh(5) = "二十五"; 20 gives "二十" because NumToCh(0) is
        /// empty; 15 gives "十五"; 10 goes to NumToCh and gives "十"; 0 and negatives give "".
        /// </summary>
        public static String NumToStrCn(int num)
        {
            if (num >= 20)
            {
                return NumToCh(num / 10) + "十" + NumToCh(num % 10);
            }
            else
                if (num > 10)
            {
                return "十" + NumToCh(num % 10);
            }
            else
                return NumToCh(num);
        }



        /// <summary>
        /// 获取指定题型的脚本路径
        /// </summary>
        /// <param name="examType"></param>
        /// <returns></returns>
        public static string GetSpecScript(ExamType examType)
        {
            // Starts from the application base directory. The Scripts subfolder is appended only
            // for the three speaking types; for example, SpeakRead gives
            // <base>\Scripts\SpeakRead.xml.
            string filename = System.AppDomain.CurrentDomain.BaseDirectory;
            switch (examType)
            {
                case ExamType.SpeakRead:
                    filename = Path.Combine(filename, @"Scripts\SpeakRead.xml");
                    break;
                case ExamType.SpeakResponse:
                    filename = Path.Combine(filename, @"Scripts\SpeakResponse.xml");
                    break;
                case ExamType.SpeakTopic:
                    filename = Path.Combine(filename, @"Scripts\SpeakTopic.xml");
                    break;
                default:
                    // An unmatched type is logged and the bare base directory is returned, so
                    // callers get a folder path, not a file.
                    ClientLog.Log.Error("GetSpecScript no match ExamType examtype=" + examType);
                    break;
            }
            return filename;
        }

        /// <summary>
        /// 清空所有的缓存
        /// </summary>
        public static void ClearAllCache()
        {
            // Clears the study-history, study-plan, paper-list and topic-list caches together, so
            // none of them keeps data from an earlier session.
            PageStudyHistory.ClearHisCache();
            PageStudyPlanList.ClearHisCache();
            ClientCache.ClearPaperListCache();
            ClientCache.ClearTopicListCache();
        }

        public static bool CheckHasActive()
        {
            return true;
        }

        public static bool CheckHasLogin()
        {
            // All three must hold: the login flag, a user record and a non-empty user name.
            if (GlobalVar.HasLogin && GlobalVar.UserInfo != null && !String.IsNullOrEmpty(GlobalVar.UserInfo.UserName))
                return true;
            return false;
        }

        /// <summary>
        /// Null UserInfo gives "" even if a registered full name is set. With isNickName, the
        /// nickname comes first, then the registered full name, then the user name; without it, the
        /// user name is always returned.
        /// </summary>
        public static string GetUserName(bool isNickName)
        {
            if (GlobalVar.UserInfo == null) return "";
            if (isNickName && !String.IsNullOrEmpty(GlobalVar.UserInfo.Nickname))
                return GlobalVar.UserInfo.Nickname;
            if (isNickName && !String.IsNullOrEmpty(GlobalVar.userRegFullName))
                return GlobalVar.userRegFullName;
            else
                return GlobalVar.UserInfo.UserName;
        }

        public static T StrToEnum<T>(string strEnum)
        {
            // Matching ignores case; an unknown name throws ArgumentException, and a numeric
            // string parses even if no member has that value.
            return (T)Enum.Parse(typeof(T), strEnum, true);
        }

        /// <summary>
        /// The order of the parts is part of the key: only userId is lower-cased, the rest are used
        /// as given, and a fixed suffix is added before hashing. A null userId throws.
        /// </summary>
        public static string CreateHashKey(string userId, string uid, string clientKey, string datetime)
        {
            StringBuilder bu = new StringBuilder();
            bu.Append(userId.ToLower());
            bu.Append(uid);
            bu.Append(clientKey);
            bu.Append(datetime);
            bu.Append("YOUR_HASH_SALT");
            return Encryption.SHA1Encypt(bu.ToString());
        }

        private static IDictionary<string, object> _appCache = new Dictionary<string, object>();

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <param name="key"></param>
        public static void SetAppCache(string key, object obj)
        {
            // Overwrites an existing key instead of throwing as Add would; a null key still
            // throws.
            if (_appCache.ContainsKey(key))
            {
                _appCache[key] = obj;
            }
            else
            {
                _appCache.Add(key, obj);
            }
        }

        /// <summary>
        /// 获取缓存
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static T GetAppCache<T>(string key)
        {
            // A missing key gives default(T); a stored value of another type throws
            // InvalidCastException on the cast.
            if (_appCache.ContainsKey(key))
            {
                return (T)_appCache[key];
            }
            return default(T);
        }


        /// <summary>
        /// 上传图片
        /// </summary>
        /// <param name="parms"></param>
        /// <param name="fileParams"></param>
        /// <returns></returns>
        public static Hashtable UploadImg(Dictionary<string, string> parms, IDictionary<string, FileItem> fileParams)
        {
            // Adds method and proname to the caller's own dictionary, overwriting any values it
            // already had, then posts through UploadNoThread and returns its Hashtable.
            string uploadUrl = ReadAppConfig("uploads", "UploadImgUrl");
            parms.SafeAdd("method", "UploadImg");
            parms.SafeAdd("proname", ProductInfo.ProductName);

            return UploadFile.GetInstance().UploadNoThread(uploadUrl, parms, fileParams);
        }

        public static Hashtable IsImgExist(Dictionary<string, string> parms, IDictionary<string, FileItem> fileParams)
        {
            string uploadUrl = ReadAppConfig("uploads", "UploadImgUrl");
            // Same endpoint and parameters as UploadImg; only the method name sent to the server
            // differs.
            parms.SafeAdd("method", "IsImgExist");
            parms.SafeAdd("proname", ProductInfo.ProductName);

            return UploadFile.GetInstance().UploadNoThread(uploadUrl, parms, fileParams);
        }
        /// <summary>
        /// 中断上传文件
        /// </summary>
        public static void AbortUpload()
        {
            UploadFile.GetInstance().AbortUpload();
        }


        /// <summary>
        /// 开启线程执行相应方法
        /// </summary>
        /// <param name="method"></param>
        public static Thread ThreadStart(Action method)
        {
            // The thread is a background thread, so it does not keep the process alive at exit.
            // Exceptions from method are not caught here, and the returned thread lets callers
            // join or check it.
            Thread thread = new Thread((() =>
            {
                method();
            }));
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }


        /// UI控件调用 this.Invoke、this.BeginInvoke

        public static void CommInvoke(this DispatcherObject dispatcher, Action action)
        {
            // Blocks until the action has run on the object's dispatcher thread.
            dispatcher.Dispatcher.Invoke(action, new object[0]);
        }

        public static void CommBeginInvoke(this DispatcherObject dispatcher, Action action)
        {
            // Queues the action on the dispatcher and returns at once, without waiting for it to
            // run.
            dispatcher.Dispatcher.BeginInvoke(action, new object[0]);
        }

        /// <summary>
        /// 获取网络图片
        /// </summary>
        /// <param name="picUrl"></param>
        /// <returns></returns>
        public static BitmapImage GetNetPic(string picUrl)
        {

            if (picUrl == null) return null;
            BitmapImage newImage = new BitmapImage();
            Stream picStream = null;
            // Set on both success and failure, so the caller does not wait the full timeout when
            // the request fails quickly.
            ManualResetEvent waitEvent = new ManualResetEvent(false);
            try
            {
                waitEvent.Reset();
                // The request runs on a background thread so the caller can give up after a
                // bounded wait.
                ThreadStart(delegate
                {
                    try
                    {
                        WebRequest request = WebRequest.Create(picUrl);
                        picStream = request.GetResponse().GetResponseStream();
                        waitEvent.Set();
                    }
                    catch (Exception ex)
                    {
                        ClientLog.Log.Error("CommHelper::InitNetPic : error : get pic url failed :", ex);
                        waitEvent.Set();
                    }
                });
                // Waits at most 5000 ms; if no response stream has arrived by then, null is
                // returned.
                waitEvent.WaitOne(5000);
                if (picStream == null) return null;
                newImage.BeginInit();
                // The response is copied into memory first, so the image does not depend on the
                // network stream, which is disposed in the finally block.
                MemoryStream ms = new MemoryStream();
                picStream.CopyTo(ms);
                newImage.StreamSource = new MemoryStream(ms.ToArray());
                newImage.EndInit();
            }
            catch (Exception ex)
            {
                ClientLog.Log.Error("CommHelper::InitNetPic : error ", ex);
            }
            finally
            {
                if (picStream != null) picStream.Dispose();
            }
            return newImage;
        }

        /// <summary>
        /// 上传以前录音文件
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="recordPath"></param>
        public static void UploadUserRecord(string paperId, string recordPath)
        {
            // All the work runs on a background thread, so the caller returns at once. A missing
            // folder or a folder with no .wav files does nothing.
            ThreadStart((delegate()
            {

                DirectoryInfo recordDir = new DirectoryInfo(recordPath);
                if (recordDir.Exists)
                {
                    FileInfo[] fileInfos = recordDir.GetFiles("*.wav");
                    if (fileInfos.Length <= 0) return;

                    //创建临时文件
                    Dictionary<string, FileItem> fileItems = new Dictionary<string, FileItem>();
                    foreach (FileInfo wavFile in fileInfos)
                    {
                        try
                        {
                            // Example: rec01.wav is converted to rec01.spx in the same folder, and
                            // the upload entry is keyed by "rec01.spx".
                            string spxName = Path.GetFileNameWithoutExtension(wavFile.Name);
                            spxName = spxName + ".spx";
                            string filePath = Path.Combine(wavFile.DirectoryName, spxName);
                            DllImporter.Wave2speex(wavFile.FullName, filePath);
                            FileItem file = new FileItem(filePath);
                            fileItems.Add(spxName, file);
                        }
                        catch (Exception ex)
                        {

                            // A file that fails conversion is logged and left out; the rest are
                            // still uploaded.
                            ClientLog.Log.Error("CommHelper::UploadUserRecordFiles", ex);

                        }
                    }
                    UploadAudioFiles(paperId, fileItems);
                }

            }));

        }

        /// <summary>
        /// 获取订购错误原因
        /// </summary>
        /// <param name="errorCord"></param>
        /// <returns></returns>
        public static string GetPurchaseErrorMessage(int errorCord)
        {
            // Any code not listed, including 0, keeps the generic failure message.
            string errorMessage = "订购失败！";
            switch (errorCord)
            {
                case 1026:
                    errorMessage = "没有订购数据!";
                    break;
                case 1027:
                    errorMessage = "金额不足!";
                    break;
                case 1028:
                    errorMessage = "用户没有有效的服务!";
                    break;
                case 1029:
                    errorMessage = "该用户没有服务!";
                    break;
                case 1030:
                    errorMessage = "更新用户服务信息失败!";
                    break;
                case 1031:
                    errorMessage = "获取订购服务信息失败!";
                    break;
                case 1032:
                    errorMessage = "扣取点数失败!";
                    break;
                case 1033:
                    errorMessage = "订购失败，向数据库插入数据失败!";
                    break;
                case 1034:
                    errorMessage = "异常出错!";
                    break;
                case 1035:
                    errorMessage = "获取服务组信息失败!";
                    break;
                case 1036:
                    errorMessage = "获取资源包失败!";
                    break;
                case 1037:
                    errorMessage = "学习卡过期!";
                    break;
                case 1038:
                    errorMessage = "此学习卡已作废!";
                    break;
                case 1039:
                    errorMessage = "订购次数已用完!";
                    break;
                case 1040:
                    errorMessage = "订购时长已用完!";
                    break;
                case 1041:
                    errorMessage = "订购时段已到期!";
                    break;
                case 1042:
                    errorMessage = "学习卡号输入错误，请重新输入!";
                    break;
                case 1043:
                    errorMessage = "学习卡号与本产品不匹配,请检查!";
                    break;
                case 1050:
                    errorMessage = "验证码错误!";
                    break;
                case 9999:
                    errorMessage = "系统错误!";
                    break;
                case -999:
                    errorMessage = "未知错误!";
                    break;
                default:
                    break;
            }
            return errorMessage;
        }


        /// <summary>
        /// 获取机器码
        /// </summary>
        /// <returns></returns>
        public static string GetMachineCode()
        {
            // Logged-in users are identified by user name; otherwise the fixed literal is
            // returned.
            if (GlobalVar.UserInfo != null)
                return GlobalVar.UserInfo.UserName;
            else
                return "empty_machinecode_temp";
        }

        /// <summary>
        /// 上传录音文件
        /// </summary>
        /// <param name="paperId"></param>
        /// <param name="fileParams"></param>
        private static void UploadAudioFiles(string paperId, IDictionary<string, FileItem> fileParams)
        {
            // Posts the converted recordings to the "UploadUrl" endpoint, tagged as UserRecord
            // with the machine code and paper id, through UploadFile.Upload rather than
            // UploadNoThread.
            string uploadUrl = ReadAppConfig("uploads", "UploadUrl");
            Dictionary<string, string> parms = new Dictionary<string, string>();
            parms.SafeAdd("method", "UploadFile");
            parms.SafeAdd("proname", ProductInfo.ProductName);
            parms.SafeAdd("filetype", "UserRecord");
            parms.SafeAdd("mcode", GetMachineCode());
            parms.SafeAdd("paperId", paperId);
            UploadFile.GetInstance().Upload(uploadUrl, parms, fileParams);
        }

        private static String NumToCh(int n)
        {
            switch (n)
            {
                case 1: return "一";
                case 2: return "二";
                case 3: return "三";
                case 4: return "四";
                case 5: return "五";
                case 6: return "六";
                case 7: return "七";
                case 8: return "八";
                case 9: return "九";
                case 10: return "十";
                // Zero maps to an empty string so that 20 reads "二十"; 10 is listed for
                // NumToStrCn(10); values outside 0..10 also give "".
                case 0: return "";
            }
            return "";
        }



        /// <summary>
        /// 取指定驱动器的剩余空间总大小(单位为MB)
        /// </summary>
        /// <param name="str_HardDiskName">只需输入代表驱动器的字母即可 </param>
        /// <returns></returns>
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            long freeSpace = 0;
            // A bare letter becomes a root such as "C:\", upper-cased below to match
            // DriveInfo.Name; "c" and "C" both find drive C.
            str_HardDiskName = str_HardDiskName + ":\\";
            System.IO.DriveInfo[] drives = System.IO.DriveInfo.GetDrives();
            foreach (System.IO.DriveInfo drive in drives)
            {
                if (drive.Name == str_HardDiskName.ToUpper())
                {
                    // 剩余空间
                    freeSpace = drive.TotalFreeSpace / (1024 * 1024);
                }
            }
            // TotalFreeSpace is in bytes and is divided by 1,048,576 with truncation; no matching
            // drive gives 0. If the matched drive is not ready, reading TotalFreeSpace throws and
            // the exception propagates.
            return freeSpace;
        }


        /// <summary>
        /// A null dictionary is ignored; an existing key is overwritten instead of throwing as Add
        /// would.
        /// </summary>
        public static void SafeAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, TKey key, TValue value)
        {
            if (dict != null)
            {
                if (dict.ContainsKey(key))
                {
                    dict[key] = value;
                }
                else
                {
                    dict.Add(key, value);
                }
            }
        }

        /// <summary>
        /// Merges every entry of value into dict, and value's entries win on shared keys; a null on
        /// either side does nothing.
        /// </summary>
        public static void SafeAdd<TKey, TValue>(this IDictionary<TKey, TValue> dict, IDictionary<TKey, TValue> value)
        {
            if (dict != null && value != null)
            {
                foreach (var p in value)
                {
                    if (dict.ContainsKey(p.Key))
                    {
                        dict[p.Key] = p.Value;
                    }
                    else
                    {
                        dict.Add(p.Key, p.Value);
                    }
                }
            }
        }

        /// <summary>
        /// Copies by serializing to memory and reading back, so every object in the graph must be
        /// [Serializable], or a SerializationException is thrown.
        /// </summary>
        public static T DeepClone<T>(this object obj)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                BinaryFormatter bf = new BinaryFormatter();
                bf.Serialize(ms, obj);
                ms.Seek(0, SeekOrigin.Begin);
                return (T)bf.Deserialize(ms);
            }
        }

        public static void ClearGlobalVar()
        {
            // Both SavedUserInfo and UserInfo are cleared. IsLogOff is set to true, which records an
            // explicit log-off rather than a state that was never logged in.
            GlobalVar.SavedUserInfo = null;
            GlobalVar.userXMLModelInfo = null;
            GlobalVar.HasLogin = false;
            // After this call, CheckHasLogin returns false and OpenUrlInBrowser sends an empty
            // clientkey.
            GlobalVar.ClientKey = string.Empty;
            GlobalVar.UserInfo = null;
            GlobalVar.userRegFullName = string.Empty;
            GlobalVar.IsInExam = false;
            GlobalVar.HeadUserName = null;
            GlobalVar.HeaderImage = null;
            GlobalVar.userRegPhoneNum = string.Empty;
            GlobalVar.userRegMobieNum = string.Empty;
            GlobalVar.IsLogOff = true;
            GlobalVar.IsStartRecord = false;
            GlobalVar.RealName = null;
        }
    }
}
