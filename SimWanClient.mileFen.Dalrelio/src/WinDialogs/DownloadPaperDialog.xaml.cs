/*
 * Dialog that downloads a list of relative file paths one at a time and shows per-file progress.
 * Loading the window starts a worker thread that, for each path, resets a shared ManualResetEvent,
 * starts the download through DownloadHelper and blocks until the completion handler sets the
 * event. When all files are done, success is reported through EventDownloadResult, the static
 * callback and DownloadResult, and the dialog closes; the cancel button aborts the worker and
 * reports cancellation the same way. Disk and download errors go out through DiskExceptionEvent.
 */
using SimUtils;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace SimWanClient.mileFen.Dalrelio.WinDialogs
{
    /// <summary>
    /// DownloadPaperDialog.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadPaperDialog : Window
    {
        public event EventHandler<EventArgs> RefreshPageEvent;
        public event EventHandler<EventDownloadArg> DiskExceptionEvent;  

        public delegate void EventDownloadHandler(EventDownloadArg e);
        public event EventDownloadHandler EventDownloadResult;

        private DownloadHelper currentDownload=null;
        /// <summary>
        /// Static, so it is shared by every instance of the dialog; it makes the worker wait for
        /// one file to finish before starting the next.
        /// </summary>
        private static ManualResetEvent _downEvent = new ManualResetEvent(false);
        private List<String> _filePathList = new List<string>();
        //试卷下载回调方法
        private static Action<EventDownloadArg> _downloadCallback = null;

        private Thread _downThread = null;

        /// <summary>
        /// Set on success or cancel; a failed download aborts the worker before it reports, so the
        /// property is left unset.
        /// </summary>
        public EventDownloadArg DownloadResult { get; set; }

        public DownloadPaperDialog()
        {
            this.InitializeComponent();
            this.btnCancle.Click += new RoutedEventHandler(btnCancle_Click);
            this.labMove.MouseLeftButtonDown += new MouseButtonEventHandler(labMove_MouseLeftButtonDown);
            this.PreviewKeyDown += new KeyEventHandler(DownloadPaperDialog_PreviewKeyDown);
            this.Loaded += new RoutedEventHandler(DownloadPaperDialog_Loaded);
        }

        void DownloadPaperDialog_Loaded(object sender, RoutedEventArgs e)
        {
            DownloadFile();
        }

        public DownloadPaperDialog(List<string> filePathList, Action<EventDownloadArg> downloadBack)
            : this()
        {
            // The callback is static, so constructing another dialog replaces it for every
            // instance.
            _downloadCallback = downloadBack;
            this._filePathList = filePathList;
        }

        private void DownloadPaperDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }


        public void DownloadFile()
        {
            //启动线程开始下载
            currentDownload = new DownloadHelper();
            currentDownload.DownloadFileCompleted += new EventHandler<AsyncCompletedEventArgs>(download_DownloadFileCompleted);
            currentDownload.DownloadProgressChanged += new EventHandler<DownloadProgressChangedEventArgs>(download_DownloadProgressChanged);

            // An empty list closes the dialog at once without raising EventDownloadResult or the
            // callback, leaving DownloadResult null.
            if (_filePathList.Count <= 0)
            {
                this.Close();
                return;
            }

            _downThread = new Thread(() =>
                {
                    for (int i = 0; i < _filePathList.Count; i++)
                    {
                        // Dispatcher.Invoke runs the UI update on the UI thread and blocks the
                        // worker until it is done.
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            this.processDownload.Value = 0;
                        }));
                        String filePath = _filePathList[i];

                        // Reset before starting the transfer, so a signal left over from the
                        // previous file cannot let WaitOne pass early.
                        _downEvent.Reset();
                        this.Dispatcher.Invoke(new Action(() =>
                        {
                            // Shows the one-based position, e.g. "2/5" for the second of five
                            // files.
                            this.txtDownloadProc.Text = String.Format("{0}/{1}", i + 1, _filePathList.Count);
                        }));
                        string url = GetDownloadUrl(filePath);
                       
                        currentDownload.DownloadFile(url, GetSaveFilePath(filePath));

                        // Released only by a completion that was not cancelled; a cancelled
                        // transfer never sets the event.
                        _downEvent.WaitOne();//等待当前文件下载结束之后  再下载别的文件。
                    }
                    EventDownloadArg e = new EventDownloadArg(true, false, null);

                    // Raised on the worker thread, so subscribers and the callback that touch the
                    // UI must marshal to the dispatcher themselves.
                    if (EventDownloadResult != null)
                        EventDownloadResult(e);

                    if (_downloadCallback != null)
                    {
                       _downloadCallback(e);
                    }

                    DownloadResult = e;
                    // Close has to run on the UI thread, so it is dispatched from the worker.
                    this.Dispatcher.Invoke(new Action(this.Close));
                });
            _downThread.Start();
        }

        #region "下载相关的event处理"

        void labMove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Aborts the worker first so it cannot go on to the next file, then cancels the active
        /// transfer, reports cancellation and closes; RefreshPageEvent is raised after Close.
        /// </summary>
        void btnCancle_Click(object sender, RoutedEventArgs e)
        {
            //终止线程下载            
            BreakDownload();
            currentDownload.Cancel();

            EventDownloadArg eventarg = new EventDownloadArg(false, true, null);

            if (EventDownloadResult != null)
                EventDownloadResult(eventarg);

            if (_downloadCallback != null)
            {               
                _downloadCallback(eventarg);
            }

            DownloadResult = eventarg;
            Close();

            if (RefreshPageEvent != null)
                RefreshPageEvent(this, e);
        }
        private void BreakDownload()
        {
            if (_downThread != null && _downThread.IsAlive)
            {
                _downThread.Abort();
            }
        }

        //获取保存文件的路径
        private String GetSaveFilePath(String filePath)
        {           
            // Paths are relative to the application folder; an existing file is deleted and a
            // missing directory is created. Only IOException is caught and reported through
            // DiskExceptionEvent, and the path is returned anyway, so the download is still
            // attempted.
            string savePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filePath);
            try
            {
                if (File.Exists(savePath))
                {
                    File.Delete(savePath);
                }

                FileInfo finfo = new FileInfo(savePath);
                if (!finfo.Directory.Exists)
                {
                    finfo.Directory.Create();
                }                
            }
            catch (IOException ex) 
            {
                EventDownloadArg e = new EventDownloadArg(false, false, ex);
                if (DiskExceptionEvent != null)
                    DiskExceptionEvent(this, e);            
            }
            return savePath;
        }

        private string GetDownloadUrl(String filePath)
        {
            string resourcePath = CommHelper.ReadAppConfig("resources", "ResourcePath");
            // No separator is inserted and every backslash in the result becomes a slash; e.g. a
            // ResourcePath of X/ and a filePath of papers\p1.dat give X/papers/p1.dat.
            resourcePath = string.Format("{0}{1}", resourcePath, filePath).Replace("\\", "/");
            return resourcePath;
        }

        //下载文件进度
        void download_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Progress may be raised off the UI thread, so the bar is updated through the
            // dispatcher.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    this.processDownload.Value = e.ProgressPercentage;
                }));
        }

        /// <summary>
        /// Cancelled completions are ignored. On error, the failure is reported and shown on the UI
        /// thread and the worker is aborted; in both the error and the success case the event is
        /// then set.
        /// </summary>
        void download_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            if (!e.Cancelled)
            {
                if (e.Error != null)
                {
                    this.Dispatcher.Invoke(new Action(() =>
                        {
                            EventDownloadArg eventarg = new EventDownloadArg(false, false, e.Error);                           
                            if (DiskExceptionEvent != null)
                                DiskExceptionEvent(this,eventarg);
                            
                            this.txtDownloadProc.Text = "对不起，下载失败，请重新下载！";
                        }));
                    //终止下载
                    BreakDownload();
                }
                _downEvent.Set();//发出信号 表示下载完成
            }
        }

        #endregion "下载相关的event处理"

        /// <summary>
        /// Does the same as btnCancle_Click: aborts the worker, cancels the transfer, reports
        /// cancellation, closes the dialog and raises RefreshPageEvent.
        /// </summary>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            //终止线程下载            
            BreakDownload();
            currentDownload.Cancel();

            EventDownloadArg eventarg = new EventDownloadArg(false, true, null);

            if (EventDownloadResult != null)
                EventDownloadResult(eventarg);

            if (_downloadCallback != null)
            {                
                _downloadCallback(eventarg);
            }

            DownloadResult = eventarg;
            Close();

            if (RefreshPageEvent != null)
                RefreshPageEvent(this, e);
        }
    }

    /// <summary>
    /// 文件下载的状态
    /// </summary>
    public class EventDownloadArg : EventArgs
    {
        /// <summary>
        /// The constructor fixes all three values; the dialog uses complete=true for success,
        /// cancel=true for cancellation, and an error with both flags false for failures.
        /// </summary>
        private Exception _error;
        private bool _cancelled;
        private bool _complete;
        /// <summary>
        /// 是否已取消下载
        /// </summary>
        public bool Cancelled
        {
            get { return _cancelled; }
        }
        /// <summary>
        /// 是否已经下载完成
        /// </summary>
        public bool Complete
        {
            get { return _complete; }
        }
        /// <summary>
        /// 如果下载出现异常，指定下载异常的错误信息
        /// </summary>
        public Exception Error
        {
            get { return _error; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="complete">是否下载完成</param>
        /// <param name="cancel">是否取消下载</param>
        /// <param name="error">下载异常的错误信息</param>
        public EventDownloadArg(bool complete, bool cancel, Exception error)
        {
            this._complete = complete;
            this._error = error;
            this._cancelled = cancel;
        }
    }
   
}
