using System.Windows;
using System.Windows.Controls;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// The page a login or registration lands on: entries to the lists, plans, history, activation,
    /// about and logging out.
    /// </summary>
    public partial class PageNavigation : Page
    {
        public PageNavigation()
        {
            InitializeComponent();
            Loaded += PageNavigation_Loaded;
        }

        private void PageNavigation_Loaded(object sender, RoutedEventArgs e)
        {
            QuickReturn.AddSite(GetType().Name, this);
            NoticeProxy.GetInstance().ShowBackBtn(false);
            txtWelcome.Text = GlobalVar.HasLogin ? "欢迎，" + CommHelper.GetUserName(true) : string.Empty;
        }

        private void BtnExamList_Click(object sender, RoutedEventArgs e)
        {
            Open(EnumCommPages.PageExamList);
        }

        private void BtnPracticeList_Click(object sender, RoutedEventArgs e)
        {
            Open(EnumCommPages.PagePracticeList);
        }

        private void BtnStudyPlan_Click(object sender, RoutedEventArgs e)
        {
            Open(EnumCommPages.PageStudyPlanList);
        }

        private void BtnStudyHistory_Click(object sender, RoutedEventArgs e)
        {
            Open(EnumCommPages.PageStudyHistory);
        }

        // The lists, plans and history lead back here through the shell's back button.
        private static void Open(EnumCommPages page)
        {
            CommonPageSwitching.SwitchCommPage(page);
            NoticeProxy.GetInstance().ShowBackBtn(true);
        }

        private void BtnActive_Click(object sender, RoutedEventArgs e)
        {
            new RegActiveDialog { Owner = Window.GetWindow(this) }.ShowDialog();
        }

        private void BtnAbout_Click(object sender, RoutedEventArgs e)
        {
            CommHelper.RunAbout();
        }

        private void BtnLogout_Click(object sender, RoutedEventArgs e)
        {
            MyMessageBox msgBox = new MyMessageBox("确定要注销吗？", "提示", MyMessageBoxButtons.YesNo) { Owner = Window.GetWindow(this) };
            msgBox.ShowDialog();
            if (msgBox.Result != MessageBoxResults.Yes)
            {
                return;
            }
            UserRequest.SynLogout();
            CommHelper.ClearGlobalVar();
            CommHelper.ClearAllCache();
            // The next user must not see this user's special-practice packages.
            PageSpecialList.ResetResList();
            CacheManager.ClearResPackageExamCache();
            CommonPageSwitching.SwitchCommPage(EnumCommPages.PageHome);
            NoticeProxy.GetInstance().ShowBackBtn(false);
            // The cached home page still has the login turned off by the last login.
            if (CommonPageSwitching.CurrHomePage != null)
                CommonPageSwitching.CurrHomePage.IsTabIndexWork(true);
        }
    }
}
