using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;

namespace SimUtils
{
    /// <summary>
    /// Compares the running program's version with the one the server app config names:
    /// local @config/app.xml, configs/ClientAppConfig → that XML's upgrade/ClientVersion item.
    /// </summary>
    public static class Upgrade
    {
        private const int Newer = 1;
        private static int _running;

        /// <summary>
        /// True when the server names a newer version; false also when the check fails.
        /// </summary>
        public static bool CheckUpgrade()
        {
            return Check() == Newer;
        }

        /// <summary>
        /// Checks on a worker thread and reports on the caller's synchronization context (the UI
        /// thread): 0 up to date, 101 no network, 102 server not reached, 103 bad upgrade data,
        /// -100 a check already running, 1 a newer version exists.
        /// </summary>
        public static void CheckAndStartProcess(Action<int> onResult)
        {
            if (Interlocked.Exchange(ref _running, 1) == 1)
            {
                onResult(-100);
                return;
            }
            SynchronizationContext context = SynchronizationContext.Current;
            ThreadPool.QueueUserWorkItem(state =>
            {
                int code = Check();
                // Starting the separate updater program for a newer version is not rebuilt.
                Interlocked.Exchange(ref _running, 0);
                if (context != null)
                    context.Post(c => onResult((int)c), code);
                else
                    onResult(code);
            });
        }

        private static int Check()
        {
            string reply;
            try
            {
                XElement local = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "@config", "app.xml"));
                XElement configs = local.Element("configs");
                string url = Item(configs, "ClientAppConfig");
                // Same rule as the client's config reader: a value without "http://" gets the server prefix.
                reply = new WebUtils().DoGet(url.Contains("http://") ? url : (string)configs.Attribute("server") + url, null);
            }
            catch (Exception)
            {
                return NetworkInterface.GetIsNetworkAvailable() ? 102 : 101;
            }
            try
            {
                Version server = new Version(Item(XElement.Parse(reply).Element("upgrade"), "ClientVersion"));
                Version current = (Assembly.GetEntryAssembly() ?? typeof(Upgrade).Assembly).GetName().Version;
                return server > current ? Newer : 0;
            }
            catch (Exception)
            {
                return 103;
            }
        }

        private static string Item(XElement section, string name)
        {
            return section.Descendants().First(e => (string)e.Attribute("name") == name).Value.Trim();
        }
    }
}
