namespace SimWanClient.mileFen.Dalrelio.Common
{
    using ElpSimWan.Model;
    using SimWanClient.mileFen.Dalrelio.Common.ExamScripts;
    using SimWanClient.mileFen.Dalrelio.CommPage;
    using SimWanClient.mileFen.Dalrelio.Notice;
    using SimWanClient.mileFen.Dalrelio.Scenes;
    using System.Collections.Generic;
    using System.Windows;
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
        static EnumCommPages currentPage = EnumCommPages.IsNull;
        static PageHome currHomePage = null; //当前是主页窗口
        static PageExamList currPageExamList = null; //当前提分练习列表页，可以切换页面
        static PageSpecialList currPageSpecialList = null; //当前专项练习列表页，可以切换页面
        static PageSimResult currExamResultPage = null; //当前考试结果页
        static PageRelationTeacherList relationTeacherListPage = null; //联系老师页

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


        /// <summary>
        /// The page kind last passed to SwitchCommPage.
        /// </summary>
        public static EnumCommPages CurrentPage
        {
            get { return CommonPageSwitching.currentPage; }
        }

        public static PageSimResult CurrExamResultPage
        {
            get { return CommonPageSwitching.currExamResultPage; }
        }

        /// <summary>
        /// Experience records get the experience result page, all others the common one.
        /// </summary>
        public static EnumExamResultPageType CurrExamResultPageByType
        {
            get
            {
                ExamType type = GlobalVar.CurrentRecord.CurrentExamType;
                return type == ExamType.ExperienceMode || type == ExamType.WebExperience
                    ? EnumExamResultPageType.ExperienceResultPage : EnumExamResultPageType.CommonResultPage;
            }
        }

        /// <summary>
        /// Built on first use, so it can be set up before it is switched to.
        /// </summary>
        public static PageRelationTeacherList RelationTeacherListPage
        {
            get { return relationTeacherListPage ?? (relationTeacherListPage = new PageRelationTeacherList()); }
        }

        public static string CurrAction = string.Empty;
        public static bool IsBackQuickPage = false;

        /// <summary>
        /// Shows or hides the shell's video popup.
        /// </summary>
        public static void ShowSmallVideo(Visibility visibility)
        {
            SimShell shell = Application.Current.MainWindow as SimShell;
            if (shell != null)
                shell.playVideoGrid.Visibility = visibility;
        }

        /// <summary>
        /// Before the result page opens a record's report: a review keeps the result page to come
        /// back to, and AfterSwitchPage registers it once the report is switched to.
        /// </summary>
        public static ActionCenter BeforeSwitchPage(bool review)
        {
            return review ? new ActionCenter { Site = EnumCommPages.PageExamResult.ToString(), Page = currExamResultPage } : null;
        }

        public static void AfterSwitchPage(ActionCenter action = null)
        {
            if (action != null)
                QuickReturn.AddSite(action.Site, action.Page);
        }

        /// <summary>
        /// Leaving the result page: it is no longer a place to come back to.
        /// </summary>
        public static void BeforeGetBackPage()
        {
            QuickReturn.DeleteSite(EnumCommPages.PageExamResult.ToString(), null);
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
                    case EnumCommPages.PageHistory:
                    case EnumCommPages.PageReview:
                        page = new PageStudyHistory();
                        break;
                    // A result page is built for each record shown, so it is not cached.
                    case EnumCommPages.PageExamResult:
                        currExamResultPage = new PageSimResult();
                        page = currExamResultPage;
                        isSave = false;
                        break;
                    case EnumCommPages.PageRelationTeacherList:
                        page = RelationTeacherListPage;
                        break;
                    // The report of GlobalVar.LastRecordCenter, shown in the exam area.
                    case EnumCommPages.PageReport:
                        currentPage = comPage;
                        RecordCenter last = GlobalVar.LastRecordCenter;
                        HisToReport(last.PaperId, last.ExamRecordId, last.CurrentExamType);
                        return null;
                    case EnumCommPages.PageStudyPlanList:
                        page = new PageStudyPlanList();
                        break;
                    // The detail of the current study task, built for each visit like the result page.
                    case EnumCommPages.PageStudyPlanDetail:
                        page = new PageStudyPlanDetail { TaskId = GlobalVar.TaskID };
                        isSave = false;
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
            currentPage = comPage;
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
            // With no stored page, the navigation page is shown.
            if (!QuickReturn.GoBack())
                SwitchCommPage(EnumCommPages.PageNavigation);
        }
    }
}
