/*
 * Sends periodic online heartbeats for one resource package and exam type from a background thread
 * owned by a lazily created singleton. StartRun stores the package id and type, aborts any running
 * thread, then starts a loop that calls Reset once and then Update every _interval milliseconds
 * while isRun stays true. StopCurrent clears the flag, aborts the thread, calls Pause for the
 * stored package and replaces the id with the empty Guid string. Reset, Update and Pause all read
 * the shared fields, so their values come from the latest StartRun.
 */
using System;
using System.Configuration;
using System.Threading;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    /// <summary>
    /// 延长在线时间
    /// </summary>
    public class UpOnlineListener
    {
        private static UpOnlineListener _instance;
        private static object _instLocker = new object();

        /// <summary>
        /// Static, so a new StartRun always finds and aborts the thread left by the previous one.
        /// </summary>
        private static Thread _currentThread;
        private bool isRun = false;
        private int _examType = -1;//试卷类型 0-模考试卷 1-机考试卷
        private string _resPackageId = string.Empty;

        /// <summary>
        /// Default period in milliseconds; the constructor overwrites it from configuration.
        /// </summary>
        private int _interval = 10000;

        private UpOnlineListener()
        {
            // The UpOnlineTime setting is the interval in milliseconds. A failed TryParse leaves
            // _interval at 0, which would make the loop spin, so the 10000 ms default is restored.
            bool parsed = Int32.TryParse(ConfigurationManager.AppSettings["UpOnlineTime"],out _interval);
            if (!parsed) 
                _interval = 10000;
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static UpOnlineListener GetInstance()
        {
            // The lock makes concurrent first calls create a single instance.
            lock (_instLocker)
            {
                if (_instance == null)
                    _instance = new UpOnlineListener();

                return _instance;
            }
        }

        /// <summary>
        /// 开始轮询
        /// </summary>
        public void StartRun(String resPackageId, int examType)
        {
            _resPackageId = resPackageId;
            _examType = examType;
            // 如果有就中断
            if (_currentThread != null && _currentThread.IsAlive)
            {
                _currentThread.Abort();
            }

            // 标记允许运行
            isRun = true;

            // 创建线程
            _currentThread = new Thread(() =>
            {
                // Runs once per started thread, before the first heartbeat, using the fields set
                // at the top of StartRun.
                Reset();
                while (isRun)//死循环
                {
                    // 更新心跳
                    Update();

                    // Logs the values captured by the lambda rather than the fields, so each line
                    // shows what this thread was started with.
                    ClientLog.Log.DebugFormat("UpOnlineListener::StartRun : UpOnline resPackageId:{0},examType:{1},wait {2}", resPackageId,examType,_interval);

                    // 睡一会
                    Thread.Sleep(_interval);
                }
            });
           
            // 后台线程模式
            _currentThread.Start();
            _currentThread.IsBackground = true;
        }

        /// <summary>
        /// 停止心跳监控_currentThread
        /// </summary>
        public void StopCurrent()
        {
            // Clearing the flag first also makes the loop end at its next check.
            isRun = false;//先停止线程死循环

            // 如果有就中断
            if (_currentThread != null && _currentThread.IsAlive)
            {
                _currentThread.Abort();
            }
            Pause();//停止下线
            ClientLog.Log.DebugFormat("UpOnlineListener::Stop : stop UpOnline current resPackageId:{0}.", _resPackageId);
            // The id is replaced only after Pause has used it; the next StartRun stores a new one.
            _resPackageId = Guid.Empty.ToString();
        }

        public void PauseCurrent()
        {

        }

        public void Continue( )
        {
          
        }

        /// <summary>
        /// 重新计时
        /// </summary>
        private void Reset()
        {
            UserRequest.UpOnlineReset(_resPackageId,_examType);
        }

        /// <summary>
        /// 更新心跳
        /// </summary>
        private void Update()
        {
            UserRequest.UpOnline(_resPackageId, _examType);
        }

        /// <summary>
        /// 停止下线
        /// </summary>
        private void Pause()
        {
            UserRequest.UpOnlinePause(_resPackageId, _examType);
        }
    }
}
