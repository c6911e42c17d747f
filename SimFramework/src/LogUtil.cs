/*
 * Holds one log4net logger named "SimFramework". The first use of the class configures log4net
 * from the application's configuration file.
 */
namespace SimFramework
{
    /// <summary>
    /// LOG支持
    /// </summary>
    class LogUtil
    {
       /// <summary>
        /// 日志
       /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger("SimFramework");

        static LogUtil()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        public static log4net.ILog Log
        {
            get { return log; }
        }
    }
}
