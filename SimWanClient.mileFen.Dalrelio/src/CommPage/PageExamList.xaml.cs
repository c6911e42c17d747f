/*
 * Shows the signed-in user's purchased resource packages, or a purchase panel when there are none.
 * On Loaded, Initi fetches the list through UserRequest, and BindPaper rebuilds the panel with one
 * UcResourcePackage per package. BindPaper copies each package's expanded state from the
 * CacheManager entries and then replaces that cache with the new controls. Buying by study card,
 * the purchase success event and deleting a package each clear the cache and call Initi again. The
 * confirmation and result dialogs run inside Dispatcher.Invoke on the page's UI thread.
 */
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// PageExamList.xaml 的交互逻辑
    /// </summary>
    public partial class PageExamList : Page
    {
        /// <summary>
        /// Holds the control most recently built by BindPaper, and each loop pass overwrites it, so
        /// after binding it refers to the last package in the list.
        /// </summary>
        UcResourcePackage _ucResourcePackage;
        List<ResourcePackage> _resourcePackages;
        UcPurResources _ucPurchasedResources;
        /// <summary>
        /// Controls built by the latest BindPaper, passed to CacheManager so the next bind can read
        /// back each package's expander state by ResPackageId.
        /// </summary>
        List<UcResourcePackage> _ucResPackageList;

        public PageExamList()
        {
            InitializeComponent();

            // Handlers are wired in the constructor so that Loaded, which starts the first data
            // load, is already subscribed when the page appears.
            InitEvent();
        }

        public void InitEvent()
        {
            this.Loaded += PageExamList_Loaded;
            btnRenew.Click += btnRenew_Click;
        }

        private void Initi()
        {
            // GetResource has to run first, because BindPaper only reads _resourcePackages and
            // never fetches.
            GetResource();
            BindPaper();
        }

        /// <summary>
        /// 获取用户已购买的试卷资源和已购买的机考资源
        /// </summary>
        private void GetResource()
        {
            _resourcePackages = new List<ResourcePackage>();

            ResourceQueryOption resQueryInfo = GetResourceQueryInfo();
            // Replaces the empty list created above with the server result, which may be null;
            // BindPaper treats null and an empty list the same way.
            _resourcePackages = UserRequest.GetUserAllResourceList(resQueryInfo);
        }

        /// <summary>
        ///绑定资源包列表
        /// </summary>
        private void BindPaper()
        {
            // 购买提示
            if (_resourcePackages == null || _resourcePackages.Count <= .0)
            {
                // A new purchase control and new handlers are created on every bind that finds no
                // packages, so the old control is removed first.
                spBuyResource.Children.Clear();
                this.bdExamPaperListPanle.Visibility = Visibility.Collapsed;
                this.spBuyResource.Visibility = Visibility.Visible;
                this.btnRenew.Visibility = Visibility.Collapsed;

                this._ucPurchasedResources = new UcPurResources();
                _ucPurchasedResources.ProServerEvent += new EventHandler<ProServerEventArgs>(UcPurchasedResources_ProServerEvent);
                _ucPurchasedResources.SucceeceEvent += UcPurchasedResources_SucceeceEvent;
                spBuyResource.Children.Add(_ucPurchasedResources);
            }
            else
            {
                this.spBuyResource.Visibility = Visibility.Collapsed;
                this.bdExamPaperListPanle.Visibility = Visibility.Visible;
                this.btnRenew.Visibility = Visibility.Visible;
                this.SpResouseList.Children.Clear();

                var cachedPackages = CacheManager.GetCacheExamResPackage();
                if (cachedPackages != null)
                {
                    // Set when any cached entry is expanded and never reset, so after the first
                    // outer pass it covers the whole cache. For example, suppose the cache holds A
                    // collapsed and B expanded, and the server returns C then A. At i = 0 the
                    // inner loop sees B expanded, so C is not forced open and keeps its default
                    // state, and A takes its cached collapsed state.
                    bool anyCachedExpanded = false;
                    _ucResPackageList = new List<UcResourcePackage>();
                    for (int i = 0; i < _resourcePackages.Count; i++)
                    {
                        this._ucResourcePackage = new UcResourcePackage(_resourcePackages[i].ListExamPaper);
                        _ucResourcePackage.ResPackageId = _resourcePackages[i].ResPackageId;
                        _ucResourcePackage.ResourcePackageName = _resourcePackages[i].ResPackageName;
                        _ucResourcePackage.DeleteResourcePackageEvent += new System.EventHandler<DeleteResourcePackageArgs>(BtnDeleteResourcePaclage_Click);
                        _ucResourcePackage.ServiceList = _resourcePackages[i].ServicePoolList;
                        SpResouseList.Children.Add(_ucResourcePackage);
                        for (int j = 0; j < cachedPackages.Count; j++)
                        {
                            if(cachedPackages[j].epResoucePackage.IsExpanded)
                            {
                                anyCachedExpanded = true;
                            }
                            // Matching on ResPackageId carries the previous expand state across a
                            // reload, so a package the user had open stays open.
                            if(_resourcePackages[i].ResPackageId == cachedPackages[j].ResPackageId)
                            {
                                _ucResourcePackage.epResoucePackage.IsExpanded = cachedPackages[j].epResoucePackage.IsExpanded;
                            }
                        }
                        _ucResPackageList.Add(_ucResourcePackage);
                        // This is only checked at the first package, after its inner loop has
                        // scanned every cached entry. The first package is opened when the cache
                        // records no expanded entry, including an empty cache.
                        if (!anyCachedExpanded && i == 0)
                        {
                            _ucResourcePackage.epResoucePackage.IsExpanded = true;
                        }
                    }
                    // The old cache is dropped and refilled with this bind's controls, so the next
                    // bind compares against the current list.
                    CacheManager.ClearResPackageExamCache();
                    CacheManager.SetCacheExamResPackage(_ucResPackageList);
                }
                else 
                {
                    _ucResPackageList = new List<UcResourcePackage>();
                    for (int i = 0; i < _resourcePackages.Count; i++)
                    {
                        this._ucResourcePackage = new UcResourcePackage(_resourcePackages[i].ListExamPaper);
                        _ucResourcePackage.ResPackageId = _resourcePackages[i].ResPackageId;
                        _ucResourcePackage.ResourcePackageName = _resourcePackages[i].ResPackageName;
                        _ucResourcePackage.DeleteResourcePackageEvent += new System.EventHandler<DeleteResourcePackageArgs>(BtnDeleteResourcePaclage_Click);
                        _ucResourcePackage.ServiceList = _resourcePackages[i].ServicePoolList;

                        // With no cache to restore from, only the first package starts expanded.
                        if (i == 0)
                        {
                            _ucResourcePackage.epResoucePackage.IsExpanded= true;
                        }
                        _ucResPackageList.Add(_ucResourcePackage);
                        SpResouseList.Children.Add(_ucResourcePackage);
                    }
                    CacheManager.SetCacheExamResPackage(_ucResPackageList);
                }
            }
        }

        public ResourceQueryOption GetResourceQueryInfo()
        {
            ResourceQueryOption option = new ResourceQueryOption();
            option.UserName = Common.GlobalVar.UserInfo.UserName;
            option.ResourceType = "0";
            option.ProductUid = ProductInfo.ProductUid;
            option.ProductId = ProductInfo.ProductId.ToString();
            return option;
        }

        private void PageExamList_Loaded(object sender, RoutedEventArgs e)
        {
            QuickReturn.AddSite(this.GetType().Name, this);
            NoticeProxy.GetInstance().ShowWaitPop(false, "");
            Initi();
        }

        private void UcPurchasedResources_ProServerEvent(object sender, ProServerEventArgs e)
        {
            // 订购输入检查
            int failCount;
            int status;

            StudyCard card = UserRequest.SubscribeByStudyCode(Common.GlobalVar.UserInfo.UserName, e.CardNumber, e.VerificationCode, out failCount, out status);
            // A status of 0 means the card was accepted; any other value is turned into a message
            // and shown in the purchase control's error text.
            if (status != 0)
            {
                string error = CommHelper.GetPurchaseErrorMessage(status);
                e.UcPurchasedResources.tbErrorMessage.Text = error;
            }
            else
            {
                //订购成功提示
                StringBuilder tipMessageBuilder = new StringBuilder("恭喜您已成功激活学习服务！\r\n\r\n\r\n");
                tipMessageBuilder.Append("您可以使用");
                tipMessageBuilder.Append(card.ResPackageName + "试卷资源，进行");
                for (int i = 0; i < card.Services.Count; i++)
                {
                    tipMessageBuilder.Append(string.Format("{0}、", card.Services[i].ServiceName));

                }

                // Each service name is appended with a trailing "、", and the last one is trimmed.
                // For services A and B, "A、B、" becomes "A、B", and then "。" and the line breaks are
                // added.
                string tipMessageStr = tipMessageBuilder.ToString().TrimEnd('、');
                tipMessageStr += "。\r\n\r\n\r\n";

                this.Dispatcher.Invoke(
                    new Action(() =>
                    {
                        MyMessageBox mb = new MyMessageBox(tipMessageStr, "提示", MyMessageBoxButtons.YesNo);
                        mb.icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("../Images/tick.png", UriKind.RelativeOrAbsolute));
                        mb.icon.VerticalAlignment = VerticalAlignment.Top;
                        mb.BtnOk.Content = "关闭提示";
                        mb.BtnCancel.Content = "开始学习";
                        mb.Width = 400;
                        mb.ShowDialog();
                        // The list is reloaded only when the dialog result is not Yes and it was
                        // not dismissed with its close button; any other outcome leaves the page
                        // as it is.
                        if (mb.Result != MessageBoxResults.Yes && !mb.IsClickCloseButton)
                        {
                            CacheManager.ClearResPackageExamCache();
                            Initi();
                        }
                    }));

            }
        }

        private void UcPurchasedResources_SucceeceEvent(object sender, EventArgs e)
        {
            // Clears the cached expander states before reloading, so the rebuilt list does not
            // restore them.
            CacheManager.ClearResPackageExamCache();
            Initi();
        }


        private void BtnDeleteResourcePaclage_Click(object sender, DeleteResourcePackageArgs e)
        {
            this.Dispatcher.Invoke(
               new Action(() =>
               {
                   MyMessageBox mb = new MyMessageBox("是否删除资源包？", "提示", MyMessageBoxButtons.YesNo);
                   mb.ShowDialog();
                   // Any answer other than Yes leaves the package untouched.
                   if (mb.Result != MessageBoxResults.Yes)
                   {


                   }
                   else
                   {
                       // 删除
                       if (!e.PaperState)
                       {
                           bool result = UserRequest.DeleteUserExamStatus(GlobalVar.UserInfo.UserName, e.ResPackageId, 0);
                           if (result)
                           {
                               // On success the cache is cleared and the page reloaded, so the
                               // list matches what the server now returns.
                               CacheManager.ClearResPackageExamCache();
                               Initi();
                           }
                           else
                           {
                               mb = new MyMessageBox("删除失败！", "提示", MyMessageBoxButtons.Ok);
                               mb.ShowDialog();
                           }
                       }
                       else
                       {
                           mb = new MyMessageBox("本资源包中含有未完成的试卷，不能删除", "提示", MyMessageBoxButtons.Ok);
                           mb.ShowDialog();
                       }
                   }
               }
               ));
        }

        /// <summary>
        /// 跳转到续费界面
        /// </summary>
        private void btnRenew_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The renewal address is read from the DGWebsite entry in the linkers section of the
            // app configuration and opened in the browser.
            string url = CommHelper.ReadAppConfig("linkers", "DGWebsite");
            CommHelper.OpenUrlInBrowser(url, true, "");
        }
    }
}
