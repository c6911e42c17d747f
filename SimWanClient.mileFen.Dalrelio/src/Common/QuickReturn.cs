using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Windows;
using System.Windows.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    public static class QuickReturn
    {
        //起始站点
        private static string _startSite = string.Empty;
        private static string _lastSite = string.Empty;
        //正常路由（每个站点最多访问一次）
        private static List<string> RouteNoraml = new List<string>();
        //路由表
        private static Dictionary<string, string> RouteMap = new Dictionary<string, string>();
        //保存的页面
        private static Dictionary<string, Page> SavePage = new Dictionary<string, Page>();

        //保存站点和站点的页面
        public static void AddSite(string site, Page page)
        {
            // One page is kept per site, and revisiting a site replaces the stored page.
            if (!SavePage.ContainsKey(site))
            {
                SavePage.Add(site, page);
            }
            else
            {
                SavePage[site] = null;
                SavePage[site] = page;
            }
            //检测是否重复添加正常路由
            if (site == _lastSite)
            {
                // Re-adding the site just added leaves the route unchanged, so consecutive
                // duplicates appear only once.
                return;
            }

            //检测是否是开始的站点
            InitRoute();
            if (site == _startSite)
            {
                // Reaching the start site restarts the route.
                RouteNoraml.Clear();
                RouteNoraml.Add(site);
                _lastSite = site;
                return;
            }
            //保存路由
            RouteNoraml.Add(site);
            _lastSite = site;
        }

        public static ReturnPage GetBackSite()
        {
            ReturnPage result = new ReturnPage();
            string backSite = MatchBackSite();
            if (backSite != null)
            {
                // The back site and every later site are dropped. For
                // ["StartSite","Exam","ReadAloud"] returning to "Exam", the index is 1 and two
                // entries are removed. The back site must be in the route and have a saved
                // page, otherwise RemoveRange or the dictionary lookup throws.
                int index = RouteNoraml.IndexOf(backSite);
                RouteNoraml.RemoveRange(index, RouteNoraml.Count - index);

                result.Site = backSite;
                result.SitePage = SavePage[backSite];
            }
            // With no matching pattern, the result keeps its default Site and SitePage.
            return result;
        }

        /// <summary>
        /// True while the route so far matches a back route.
        /// </summary>
        public static bool HasMenuBack
        {
            get { return MatchBackSite() != null; }
        }

        /// <summary>
        /// Shows the back site's page; false when there is none. A back site named "PageReport"
        /// goes through the report switch instead of the page switch.
        /// </summary>
        public static bool GoBack()
        {
            ReturnPage back = GetBackSite();
            if (back.SitePage == null)
                return false;
            if (back.Site == "PageReport")
                NoticeProxy.GetInstance().SwitchToReport(back.SitePage);
            else
                NoticeProxy.GetInstance().SwitchCommPage(back.SitePage);
            return true;
        }

        /// <summary>
        /// Drops a site from the route with its saved page, so nothing goes back to it. The page
        /// argument is not used.
        /// </summary>
        public static void DeleteSite(string site, Page page)
        {
            RouteNoraml.Remove(site);
            SavePage.Remove(site);
            _lastSite = RouteNoraml.Count > 0 ? RouteNoraml[RouteNoraml.Count - 1] : string.Empty;
        }

        /// <summary>
        /// Shows text in a message box over owner's window, modal or not; onClosed runs when it
        /// closes.
        /// </summary>
        public static void CommonShowChildWindow(bool isShow, bool isModal, string text, string title, Action onClosed, FrameworkElement owner)
        {
            if (!isShow)
                return;
            MyMessageBox box = new MyMessageBox(text, title, MyMessageBoxButtons.Ok);
            box.Owner = Window.GetWindow(owner);
            if (onClosed != null)
                box.Closed += (s, e) => onClosed();
            if (isModal)
                box.ShowDialog();
            else
                box.Show();
        }

        /// <summary>
        /// The back site of the first route pattern matching the whole route so far, or null.
        /// </summary>
        private static string MatchBackSite()
        {
            InitRoute();
            string myRoute = string.Empty;
            //拼装字符串  例如：StartSite-Exam-ReadAloud-ListenRepeat-
            RouteNoraml.ForEach((p) =>
            {
                myRoute = myRoute + p + "-";
            });
            //匹配路由
            foreach (string pattern in RouteMap.Keys)
            {
                //字符串匹配
                Match match = Regex.Match(myRoute, pattern);
                // A pattern is accepted only when its first match covers the whole route minus the
                // trailing "-". The first pattern that does so wins.
                if (match.Value + "-" == myRoute)
                {
                    return RouteMap[pattern];
                }
            }
            return null;
        }

        //初始化往返路由
        private static void InitRoute()
        {
            // The file is loaded on the first call that finds RouteMap empty, so a file with no
            // routes is reloaded on every call. Duplicate map attributes make Add throw.
            if (RouteMap.Count == 0)
            {
                //需要读取的xml文件
                string FilePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "@config", "quickReturn.xml");
                //加载xml文件
                XElement xDoc = XElement.Load(FilePath);
                //读取常驻站点
                _startSite = xDoc.Element("startSite").Value;
                //所有的路由
                var routes = xDoc.Element("routes").Elements("route");

                string pattern = string.Empty;
                string backSite = string.Empty;
                foreach (var p in routes)
                {
                    //正则表达式
                    pattern = p.Attribute("map").Value;
                    //返回站点
                    backSite = p.Attribute("returnSite").Value;
                    RouteMap.Add(pattern, backSite);
                }
            }
        }
    }
}
