/*
 * Reads the client's configuration from XML. The local app.xml supplies the addresses of two
 * documents, and LoadAppConfig fetches them through UserRequest and parses them into static
 * fields. GetAppConfig finds an item by section and name attribute in one of those documents. It
 * prefixes relative values with the section's server attribute and caches the result under
 * "section/name". examset.xml and readTitle.xml are read from disk on first use and kept
 * afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using SimUtils;
using System.Collections;
using System.IO;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public class ConfigManager
    {
        /// <summary>
        /// Loaded lazily by GetExamSetting and never reloaded.
        /// </summary>
        private static XElement _xexamSet = null;
        /// <summary>
        /// The server app config.
        /// </summary>
        private static XElement _serverAppConfig = null;

        /// <summary>
        /// Both server documents and the local app.xml share this cache. An entry is added only
        /// when its key is absent, so for the same section and name the first value found wins. The
        /// key comparison ignores case, so "Configs/x" returns the value cached for "configs/x".
        /// </summary>
        private static IDictionary<string, string> _configList = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        private static XElement _shareConfig = null;
        private static XElement _readTitle = null;
        /// <summary>
        /// 获取服务器端app.xml配置
        /// </summary>
        public static void LoadAppConfig()
        {
            string shareConfig = string.Empty; 
            //获取服务器地址
            string appConfig = GetLocalAppConfig(out shareConfig);
            string result = string.Empty;
            // Each document is fetched only while its field is null. If XElement.Parse throws, the
            // field stays null and the next call fetches it again.
            if (_serverAppConfig == null)
            {
                result = UserRequest.GetServerAppConfig(appConfig);
                _serverAppConfig = XElement.Parse(result);
            }

            if (_shareConfig == null)
            {
                result = UserRequest.GetServerAppConfig(shareConfig);
                _shareConfig = XElement.Parse(result);
            }
        }

        public static string GetAppConfig(string appType, string name,bool isAppConfig)
        {
            // The cache is checked before the arguments and is keyed by section and name; the
            // sections of the two documents and of the local app.xml have different names.
            string key = appType + "/" + name;
            if (_configList.Count > 0 && _configList.ContainsKey(key) && !string.IsNullOrEmpty(_configList[key]))
            {
                return _configList[key];
            }
            else if(string.IsNullOrEmpty(appType) || string.IsNullOrEmpty(name))
            { return string.Empty; }

            // A call loads both documents if either is missing; LoadAppConfig skips whichever one
            // is already parsed.
            if (_shareConfig == null || _serverAppConfig==null)
            {
                //获取服务器端app.xml配置
                LoadAppConfig();
            }
            if (isAppConfig)
            {
                return GetAppConfig(appType, name, _serverAppConfig);
            }
            else
            {
                return GetAppConfig(appType, name, _shareConfig);
            }
            
        }

        /// <summary>
        /// 获取本地app.xml配置
        /// </summary>
        /// <param name="shareConfig">输出参数，分享配置地址</param>
        /// <returns>返回应用程序数据接口地址</returns>
        public static string GetLocalAppConfig(out string shareConfig)
        {
            // The file is resolved against the application base directory, and XElement.Load
            // throws if it is missing. Both lookups here also go into the shared cache under
            // "configs/…".
            var appConfigFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"@config/app.xml");
            XElement xeConfig = XElement.Load(appConfigFile);
            shareConfig = GetAppConfig("configs", "ClientShareConfig", xeConfig);
            return GetAppConfig("configs", "ClientAppConfig", xeConfig);
        }

        /// <summary>
        /// 获取应用程序数据接口地址
        /// </summary>
        /// <param name="appType"></param>
        /// <returns></returns>
        public static string GetAppServer(string appType)
        {
            // Requires LoadAppConfig to have run, and requires the section to exist with a server
            // attribute.
            XElement xeConfig = _serverAppConfig.Element(appType);
            return xeConfig.Attribute("server").Value;
        }

        /// <summary>
        /// 获取某个模板的设置
        /// </summary>
        /// <param name="examType">表示模板编号</param>
        /// <param name="attr">属性节点名称 [TNodeShow:TNodeShow显示/TNodeHide:TNodeHide隐藏]</param>
        /// <returns></returns>
        public static string GetExamSetting(string examType, string attr)
        {
            if (_xexamSet == null)
            {
                _xexamSet = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "@config/examset.xml"));
            }
            // A missing section or child element gives an empty string rather than an exception.
            XElement xeConfig = _xexamSet.Element(examType);
            if (xeConfig != null)
            {
                XElement xElement = xeConfig.Element(attr);
                if (xElement != null)
                {
                    return xElement.Value;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// 获取声明文字
        /// </summary>
        /// <param name="readType"></param>
        /// <returns></returns>
        public static string GetReadTitleSetting(string readType)
        {
            if (_readTitle == null)
            {
                _readTitle = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "@config/readTitle.xml"));
            }
            // Returns the element's text; a missing section gives an empty string.
            XElement xeConfig = _readTitle.Element(readType);
            if (xeConfig != null) return xeConfig.Value;
            return string.Empty;
        }

        private static string GetAppConfig(string appType, string name, XElement appConig)
        {
            //获取服务器端app.xml信息
            XElement xeConfig = appConig.Element(appType);
            // The section must exist and carry a server attribute, and every descendant searched
            // needs a name attribute. The name match uses ==, so it is case-sensitive.
            string server = xeConfig.Attribute("server").Value;
            XElement xeItem = xeConfig.Descendants().FirstOrDefault(p =>
            {
                return p.Attribute("name").Value == name;
            });

            if (xeItem != null)
            {
                string value = xeItem.Value;
                if (!string.IsNullOrEmpty(value))
                {
                    if (!value.Contains("http://") && !value.Contains("https://"))
                    {
                        value = server + value;
                    }
                    string key = appType + "/" + name;
                    // Empty values return before this point and are never cached, so such a lookup
                    // is repeated on every call.
                    if (!_configList.ContainsKey(key))
                    {
                        _configList.Add(key, value);
                    }
                    return value;
                }
            }
            return string.Empty;
        }
    }
}
