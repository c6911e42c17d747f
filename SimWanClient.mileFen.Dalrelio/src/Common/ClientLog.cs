/*
 * Provides one shared log4net logger named "ClientLog"; the static constructor loads the XML
 * configuration once, before the logger is first used.
 */
using log4net;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class ClientLog
    {
        static readonly ILog log = LogManager.GetLogger("ClientLog");

        static ClientLog()
	    {
	        log4net.Config.XmlConfigurator.Configure();
	    }

        public static ILog Log
        {
            get
            {
                return log;
            }
        }
    }
}
