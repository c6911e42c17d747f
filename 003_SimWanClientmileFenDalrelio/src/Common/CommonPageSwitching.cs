namespace SimWanClient.mileFen.Dalrelio.Common
{
    using ElpSimWan.Model;
    using SimWanClient.mileFen.Dalrelio.CommPage;
    using SimWanClient.mileFen.Dalrelio.Notice;
    using SimWanClient.mileFen.Dalrelio.Scenes;
    using System.Collections.Generic;
    using System.Windows.Controls;

    /// <summary>
    /// 应用系统公共页面切换框架
    /// </summary>
    public class CommonPageSwitching
    {
        /// <summary>
        /// One instance per page kind is cached here and reused on every later switch, so a page
        /// keeps its state between visits. Only the default branch bypasses the cache.
        /// </summary>
        static Dictionary<EnumCommPages, Page> savePageList = new Dictionary<EnumCommPages, Page>();
        static EnumCommPages currentEnum = EnumCommPages.IsNull;
        static Page currentPage = null;
        static PageHome currHomePage = null; //当前是主页窗口
        static PageExamList currPageExamList = null; //当前提分练习列表页，可以切换页面
        static PageSpecialList currPageSpecialList = null; //当前专项练习列表页，可以切换页面
        static INoticeCenter _noticeHelper = NoticeProxy.GetInstance();

        /// <summary>
        /// 当前是主页窗口
        /// </summary>
        public static PageHome CurrHomePage
        {
            get { return CommonPageSwitching.currHomePage; }
            set { CommonPageSwitching.currHomePage = value; }
        }

        /// <summary>
        /// 当前提分练习列表页，可以切换页面
        /// </summary>
        public static PageExamList CurrListExamPage
        {
            get { return CommonPageSwitching.currPageExamList; }
            set { CommonPageSwitching.currPageExamList = value; }
        }

        /// <summary>
        /// 当前专项练习列表页，可以切换页面
        /// </summary>
        public static PageSpecialList CurrListSpecialPage
        {
            get { return CommonPageSwitching.currPageSpecialList; }
            set { CommonPageSwitching.currPageSpecialList = value; }
        }


        public static Page CurrentPage
        {
            get { return CommonPageSwitching.currentPage; }
            set { CommonPageSwitching.currentPage = value; }
        }


        /// <summary>
        /// 设置公共页面切换framework当前页，切换操作以comPage为输入源，Page页为输出源
        /// </summary>
        /// <param name="comPage"></param>
        /// <returns></returns>
        public static Page SwitchCommPage(EnumCommPages comPage)
        {
            Page page = null;
            if (savePageList.ContainsKey(comPage))
            {
                page = savePageList[comPage];
            }
            else
            {
                bool isSave = true;

                switch (comPage)
                {
                    case EnumCommPages.PageHome:
                        // The home page and both list pages are also published through their
                        // properties, so other code reaches the same instance the cache returns.
                        CurrHomePage = new PageHome();
                        page = CurrHomePage;
                        break;
                    case EnumCommPages.PageNavigation:
                        page = new PageNavigation();
                        break;
                    case EnumCommPages.PageExamList:
                        CurrListExamPage = new PageExamList();
                        page = CurrListExamPage;
                        break;
                    case EnumCommPages.PagePracticeList:
                        CurrListSpecialPage = new PageSpecialList();
                        page = CurrListSpecialPage;
                        break;
                    case EnumCommPages.PageStudyHistory:
                        page = new PageStudyHistory();
                        break;
                    case EnumCommPages.PageStudyPlanList:
                        page = new PageStudyPlanList();
                        break;
                    case EnumCommPages.PageStudyPlanDetail:
                        break;
                    case EnumCommPages.PageEmpty:
                        page = new PageEmpty();
                        break;
                    // Values not listed get a fresh PageHome each time and are never cached, so
                    // they cannot displace the cached home page.
                    default:
                        page = new PageHome();
                        isSave = false;
                        break;
                }

                if (isSave)
                {
                    savePageList.Add(comPage, page);
                }
            }

            // Recorded for cached and newly built pages alike, just before the notice center shows
            // the page.
            currentEnum = comPage;
            NoticeProxy.GetInstance().SwitchCommPage(page);

            return page;
        }

        public static void HisToReport(string paperId, string recordId, ExamType examType)
        {
            Page page = null;
            // The three speaking types open SpecReport; None and the three exam modes share
            // ExamReport.
            switch (examType)
            {
                case ExamType.None:
                case ExamType.ExamMode:
                case ExamType.PracticeMode:
                case ExamType.ExperienceMode:
                    page = new ExamReport(paperId, recordId, examType);
                    break;
                case ExamType.SpeakRead:
                case ExamType.SpeakResponse:
                case ExamType.SpeakTopic:
                    page = new SpecReport(paperId, recordId, examType);
                    break;
            }
            NoticeProxy.GetInstance().SwitchToReport(page);
        }
        /// <summary>
        /// 回退上一页
        /// </summary>
        public static void GetBackPage()
        {
            // A back site named "PageReport" must go through the report switch instead of the page
            // switch. With no stored page, the navigation page is shown.
            ReturnPage returnpage = QuickReturn.GetBackSite();

            if (returnpage.SitePage != null)
            {
                if (returnpage.Site == "PageReport")
                {
                    NoticeProxy.GetInstance().SwitchToReport(returnpage.SitePage);
                }
                else
                    _noticeHelper.SwitchCommPage(returnpage.SitePage);
            }
            else
                SwitchCommPage(EnumCommPages.PageNavigation);
        }
    }
}
