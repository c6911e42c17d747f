/*
 * Application class of the WPF client: the constructor may open a log console and attaches the
 * unhandled-exception and Exit handlers. OnStartup then stores any command-line arguments and
 * either ends a duplicate instance at once or copies product settings from appSettings into
 * ProductInfo. On exit it saves the user info, clears the temp directory, kills the processes
 * named by the ProStart setting and any open help or about viewer, and finally kills its own
 * process. The static IsShowUpRecordDialog flag is filled from configuration during GetAppInfo.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Configuration;
using System.IO;
using SimWanClient.mileFen.Dalrelio.Common;
using ElpSimWan.Model;
using SimUtils;
using System.Windows.Threading;

namespace SimWanClient.mileFen.Dalrelio
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Backing field for IsShowUpRecordDialog. It stays false until GetAppInfo reads
        /// ShowUpdateRecord, and it also stays false if that read throws.
        /// </summary>
        private static bool isShowUpRecordDialog = false;

        /// <summary>
        /// 是否自动弹出版本升级对话框
        /// </summary>
        public static bool IsShowUpRecordDialog
        {
            get { return App.isShowUpRecordDialog; }
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Arguments are stored only when some were passed, so GlobalVar.StartArg keeps its
            // earlier value when the app starts without any.
            if (e.Args.Length > 0)
            {
                GlobalVar.StartArg = e.Args;
            }
            // When CheckAppRunning reports another running instance, this instance ends itself, so
            // GetAppInfo and the upload flags are never set in it.
            if (CommHelper.CheckAppRunning())
            {
                Process current = Process.GetCurrentProcess();
                // Process.Kill ends the process at once, so the Exit handler (CurrentAppExit) does
                // not run for the duplicate instance.
                current.Kill(); //退出此实例
            }
            else
            {
                GetAppInfo();
                CommHelper.IsUploadFile = true;
                CommHelper.IsSelectUpload = true;
            }
            

        }

        /// <summary>
        /// 杀死等待进程
        /// </summary>
        public static void KillWaitProcess()
        {
            // ProStart holds a process name as GetProcessesByName expects it. A missing or empty
            // setting skips the kill entirely.
            String waitProcess = ConfigurationManager.AppSettings["ProStart"];
            if (!string.IsNullOrEmpty(waitProcess))
            {
                // Every process with that name is killed, not only one started by this client.
                Process[] ps = Process.GetProcessesByName(waitProcess);
                foreach (Process p in ps)
                {
                    p.Kill();
                }
            }
        }

        /// <summary>
        /// Exit handler attached in the constructor. The order matters: the console is freed, user
        /// info saved and temp files cleared before KillSelf ends the process, because nothing
        /// after KillSelf runs.
        /// </summary>
        private void CurrentAppExit(object sender, EventArgs e)
        {
            DllImporter.FreeConsole();
            SaveUserInfoManager.SaveUserInfo(GlobalVar.SavedUserInfo);
            ResourceUtil.ClearTempDir();
            ClientLog.Log.InfoFormat("App.CurrentAppExit info:{0}", e);
            KillWaitProcess();
            KillSelf();
        }

        /// <summary>
        /// Handles exceptions not caught on any thread. It saves user state and clears the temp
        /// directory before logging, so that work is done even if the process then ends.
        /// </summary>
        void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            SaveUserInfoManager.SaveUserInfo(GlobalVar.SavedUserInfo);
            ResourceUtil.ClearTempDir();
            ClientLog.Log.ErrorFormat("App all Error UnhandledException error:{0}", e.ExceptionObject);
        }

        void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            ClientLog.Log.ErrorFormat("App::DispatcherUnhandledException:{0}", e.Exception);
            // Marking the exception handled keeps the UI thread running after a dispatcher
            // exception; the exception is only logged.
            e.Handled = true;
        }

        public App()
        {
            // IsShowLogConsole must be present and must read as a boolean, because bool.Parse
            // throws on null or on any other text.
            if (bool.Parse(ConfigurationManager.AppSettings["IsShowLogConsole"]))
            {
                DllImporter.AllocConsole();
            }
            // The handlers are attached in the constructor, so they are in place before OnStartup
            // runs.
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(this.CurrentDomain_UnhandledException);
            this.DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
            this.Exit += new System.Windows.ExitEventHandler(this.CurrentAppExit);
            ClientLog.Log.Debug("App::App : is load conplete.");
        }

        /// <summary>
        /// kill自己
        /// </summary>
        public static void KillSelf()
        {
            try
            {
                // The help viewers are killed first, because nothing runs after
                // currentProcess.Kill.
                KillHelpDoc();
                Process currentProcess = Process.GetCurrentProcess();
                currentProcess.Kill();
            }
            catch (Exception e)
            {
                ClientLog.Log.Error("App::KillSelf:", e);
            }
        }

        /// <summary>
        /// 获取产品信息
        /// </summary>
        private void GetAppInfo()
        {
            String showUpdateRecord = null;
            try
            {
                showUpdateRecord = ConfigurationManager.AppSettings["ShowUpdateRecord"];
                // Only the text "true" enables the dialog, in any case and with any surrounding
                // whitespace. Any other value, or a missing one, disables it.
                if (!string.IsNullOrEmpty(showUpdateRecord) && showUpdateRecord.Trim().ToLower() == "true")
                    isShowUpRecordDialog = true;
                else
                    isShowUpRecordDialog = false;
            }
            catch (Exception e)
            {
                ClientLog.Log.Error("App::GetAppInfo ShowUpdateRecord error:", e);
            }

            try
            {
                // Each setting is copied only when its key exists, so a ProductInfo field keeps
                // its earlier value when its key is absent.
                if (this.ConfigHasKey("AppName"))
                    ProductInfo.AppName = ConfigurationManager.AppSettings["AppName"];

                if (this.ConfigHasKey("CopyrightName"))
                    ProductInfo.CopyrightName = ConfigurationManager.AppSettings["CopyrightName"];

                // ProductId is always assigned. It gets 0 when the key is absent or int.TryParse
                // fails, because TryParse sets productId to 0 on failure.
                int productId = 0;
                if (this.ConfigHasKey("ProductId"))
                    int.TryParse(ConfigurationManager.AppSettings["ProductId"], out productId);
                ProductInfo.ProductId = productId;

                if (this.ConfigHasKey("ProductName"))
                    ProductInfo.ProductName = ConfigurationManager.AppSettings["ProductName"];
                if (this.ConfigHasKey("ProductUid"))
                    ProductInfo.ProductUid = ConfigurationManager.AppSettings["ProductUid"];

                if (this.ConfigHasKey("AppHeadName"))
                    ProductInfo.AppHeadName = ConfigurationManager.AppSettings["AppHeadName"];

                String helpFilePath = string.Empty;
                if (this.ConfigHasKey("HelpFile"))
                    helpFilePath = ConfigurationManager.AppSettings["HelpFile"];
                // An absent or empty HelpFile falls back to Help\Help.chm. The path is then joined
                // to ResourceUtil.APP_PATH, and a rooted HelpFile value would replace APP_PATH
                // under Path.Combine.
                if (string.IsNullOrEmpty(helpFilePath))
                    helpFilePath = "Help\\Help.chm";
                ProductInfo.HelpFilePath = Path.Combine(ResourceUtil.APP_PATH, helpFilePath);

                String aboutFileInfo = string.Empty;
                if (this.ConfigHasKey("AboutFile"))
                    aboutFileInfo = ConfigurationManager.AppSettings["AboutFile"];
                // The same fallback rule gives Help\About.chm for the about file.
                if (string.IsNullOrEmpty(aboutFileInfo))
                    aboutFileInfo = "Help\\About.chm";
                ProductInfo.AboutFilePath = Path.Combine(ResourceUtil.APP_PATH, aboutFileInfo);
            }
            catch (Exception e)
            {
                ProductInfo.AppName = "某省高中英语听说学习—冲刺版";
                ProductInfo.CopyrightName = "示例软件公司  版权所有";
                ProductInfo.ProductId = 0;
                ClientLog.Log.Error("\tApp::GetAppInfo error:", e);
            }
        }

        /// <summary>
        /// 判断配置中是否包含key
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        private bool ConfigHasKey(string key)
        {
            // Returns true on the first key that is equal to the given name, and false when
            // AppSettings has no keys at all.
            foreach (string _key in ConfigurationManager.AppSettings.AllKeys)
            {
                // The lookups that follow use the exact name, so the key must match it exactly.
                if (_key == key)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 杀死帮助文档进程
        /// </summary>
        private static void KillHelpDoc()
        {
            try
            {
                // -1 means no viewer was recorded. Any other id is looked up and killed only if
                // that process is still named "hh", since the id may now belong to another
                // program.
                if (GlobalVar.HelpProcessId != -1)
                {
                    // GetProcessById throws when no process has that id. The catch logs it, and
                    // the about viewer is still tried in its own try block.
                    Process p = Process.GetProcessById(GlobalVar.HelpProcessId);
                    if (p.ProcessName.ToLower() == "hh")
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                ClientLog.Log.ErrorFormat("App::KillHelpDoc : HelpProcess: {0}", e.Message);
            }

            try
            {
                if (GlobalVar.AboutProcessId != -1)
                {
                    Process p = Process.GetProcessById(GlobalVar.AboutProcessId);
                    if (p.ProcessName.ToLower() == "hh")
                    {
                        p.Kill();
                    }
                }
            }
            catch (Exception e)
            {
                ClientLog.Log.ErrorFormat("App::KillHelpDoc : HelpProcess: {0}", e.Message);
            }
        }
    }
}
