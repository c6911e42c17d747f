/*
 * Shows the user's special-practice resource packages as expandable controls, filtered by a
 * selectable topic type, or a purchase panel when the user has none. Loading runs Initi, then
 * GetResource, which filters a deep clone of the cached package list or fetches it from the server
 * and caches it. Then BindPracticePaper reuses UcResourcePackage controls cached per topic type or
 * builds new ones, and BindTopicTypeButton runs only while the static button is null. The static
 * _topicType and _ucTopicTypesButton and the CacheManager caches outlive a page instance, so
 * ResetResList is called before Initi whenever server data changes, as after activation or
 * deletion. Topic-type clicks rerun only GetResource and BindPracticePaper.
 */
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Controls;
using SimWanClient.mileFen.Dalrelio.Notice;
using SimWanClient.mileFen.Dalrelio.WinDialogs;
using System.Windows.Media.Imaging;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// PageSpecialList.xaml 的交互逻辑
    /// </summary>
    public partial class PageSpecialList : Page
    {
        #region "Private Members"
        /// <summary>
        /// 题型类型
        /// </summary>
        private const string AllType = "AllType";
        /// <summary>
        /// Static, so it outlives the page; it ends up holding the last button BindTopicTypeButton
        /// created, and Initi uses only its null state to decide whether the buttons still need
        /// building.
        /// </summary>
        private static UcTopicTypeButton _ucTopicTypesButton;
        private UcResourcePackage _ucResourcePackage;
        private UcPurResources _ucPurchasedResources;
        /// <summary>
        /// Packages for the current topic type, with ListExamTopic already filtered and
        /// ServicePoolList taken from the latest server status; BindPracticePaper reads it.
        /// </summary>
        private List<ResourcePackage> _resourcePackages;
        private List<ResourcePackage> _resourcePackagesStatus;
        private List<UcResourcePackage> _ucResPackageList;
        private List<UcTopicTypeButton> _ucTopicTypesButtonList;
        /// <summary>
        /// Loaded only in GetResource's uncached branch; BindTopicTypeButton iterates it.
        /// </summary>
        private List<TopicType> _topicTypesList;
        /// <summary>
        /// Empty means all topic types; shared by every instance and used both as the topic filter
        /// and, through AllType, as the control-cache key.
        /// </summary>
        private static string _topicType = "";
        #endregion

        public PageSpecialList()
        {
            InitializeComponent();
            InitEvents();
        }

        #region "Init Event register"
        private void InitEvents()
        {
            // Each Loaded event reruns the full Initi load.
            this.Loaded += PageSpecialList_Loaded;
            btnRenew.Click += btnRenew_Click;
        }
        #endregion

        #region "Static Funcs"
        /// <summary>
        /// 清空刷新资源列表
        /// </summary>
        public static void ResetResList()
        {
            // Clearing the cache sends the next GetResource to the server.
            CacheManager.ClearResPackageTopicCache();
            _topicType = "";//初始化题型默认值
            _ucTopicTypesButton = null;//初始化题型控件
        }
        #endregion

        #region "Inited by ResPackage/TopicType"
        private void Initi()
        {
            // Order matters: the two bind steps read _resourcePackages and _topicTypesList, which
            // GetResource fills.
            GetResource();
            BindPracticePaper();
            if (_ucTopicTypesButton == null)
            {
                BindTopicTypeButton();
            }
        }
        #endregion

        #region "Logic for LoadData"
        /// <summary>
        /// 获取资源包
        /// </summary>
        private void GetResource()
        {
            ResourceQueryOption queryOption = GetResourceQueryInfo();
            List<ResourcePackage> tpResPackages = CacheManager.GetCacheTopicResPackageList();
            // A non-empty cached list means the packages were fetched earlier; the topic-type
            // filter is then applied locally here instead of on the server.
            if (tpResPackages != null && tpResPackages.Count > 0)
            {
                List<ResourcePackage> lstResClone = new List<ResourcePackage>();
                IEnumerable<ExamTopic> tpExamTopic;
                foreach (ResourcePackage item in tpResPackages)
                {
                    // Only topics whose EnumString equals the current _topicType exactly are kept
                    // in the clone; the empty _topicType keeps every topic.
                    tpExamTopic = item.ListExamTopic.Where(p => _topicType == "" || p.TopicType.EnumString == _topicType);
                    // The deep clone leaves the cached package intact, so a later topic switch
                    // still filters from its full topic list.
                    ResourcePackage tpResource = CommHelper.DeepClone<ResourcePackage>(item);
                    tpResource.ListExamTopic = tpExamTopic.ToList<ExamTopic>();
                    lstResClone.Add(tpResource);
                }
                _resourcePackages = lstResClone;

                //与数据库中试卷的状态保持一致
                _resourcePackagesStatus = UserRequest.GetUserAllResourceListStatus(queryOption);

                #region "获取产品资源包集合"

                // Clearing the cache and calling Initi again sends the nested GetResource down the
                // uncached branch to reload from the server; once that returns, the caller of this
                // GetResource still continues with its own steps.
                if (_resourcePackages.Count != _resourcePackagesStatus.Count)//如果数据库中的试卷状态信息发失变化，则按原来的处理
                {
                    CacheManager.ClearResPackageTopicCache();
                    Initi();
                }
                else
                {
                    // Equal counts: each package takes the ServicePoolList of the status entry
                    // with the same ResPackageId, found by comparing every pair; a package with no
                    // match keeps its cloned service list.
                    for (int i = 0; i < _resourcePackages.Count; i++)
                    {
                        for (int j = 0; j < _resourcePackagesStatus.Count; j++)
                        {
                            if (_resourcePackages[i].ResPackageId == _resourcePackagesStatus[j].ResPackageId)
                            {
                                _resourcePackages[i].ServicePoolList = _resourcePackagesStatus[j].ServicePoolList; ;
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                _resourcePackages = new List<ResourcePackage>();
                // The query carries the current _topicType; a null or empty result is not cached,
                // so the next load asks the server again.
                _resourcePackages = UserRequest.GetUserAllResourceList(queryOption);
                if (_resourcePackages != null && _resourcePackages.Count > 0)
                {
                    CacheManager.SetCacheTopicResPackageList(_resourcePackages);
                }
                // Topic types are refreshed only on this branch, i.e. after the package cache was
                // empty.
                _topicTypesList = UserRequest.GetAllTopicTypeList();
            }
          
          
        }

        /// <summary>
        /// 绑定练习卷列表
        /// </summary>
        private void BindPracticePaper()
        {
            // Null or empty means no packages: the list, renew button and topic filter are hidden
            // and a new UcPurResources is shown for activating a study card.
            if (_resourcePackages == null || _resourcePackages.Count <= 0)
            {
                    spBuyResource.Children.Clear();
                    bdExamPaperListPanle.Visibility = Visibility.Collapsed;
                    spBuyResource.Visibility = Visibility.Visible;
                    btnRenew.Visibility = Visibility.Collapsed;
                    gridTopicType.Visibility = Visibility.Collapsed;

                    _ucPurchasedResources = new UcPurResources();
                    // Activation and its success are handled by this page, which reloads the list
                    // afterwards.
                    _ucPurchasedResources.ProServerEvent += UcPurchasedResources_ProServerEvent;
                    _ucPurchasedResources.SucceeceEvent += UcPurchasedResources_SucceeceEvent;
                    spBuyResource.Children.Add(_ucPurchasedResources);

            }
            else
            {
                bdExamPaperListPanle.Visibility = Visibility.Visible;
                spBuyResource.Visibility = Visibility.Collapsed;
                btnRenew.Visibility = Visibility.Visible;
                gridTopicType.Visibility = Visibility.Visible;
                SpTopicResouseList.Children.Clear();
                // Controls are cached per topic type, with AllType standing for the empty filter;
                // for example after choosing a type and returning to 不限, the controls built under
                // AllType are reused with their expansion state.
                List<UcResourcePackage> cachedPackages = CacheManager.GetCacheTopicResPackage(_topicType == "" ? AllType : _topicType);
                if (cachedPackages != null)
                {
                    Boolean anyExpanded = false;
                    for (int i = 0; i < cachedPackages.Count; i++)
                    {
                        // Tracks whether any reused package is still expanded, so the first one is
                        // opened only when none is.
                        if (cachedPackages[i].epResoucePackage.IsExpanded == true)
                        {
                            anyExpanded = true;
                        }
                        #region <<设置服务列表>>
                        // Reused controls get the service lists GetResource just refreshed,
                        // matched by ResPackageId.
                        for (int j = 0; j < _resourcePackages.Count; j++)
                        {
                            if (cachedPackages[i].ResPackageId == _resourcePackages[j].ResPackageId)
                            {
                                cachedPackages[i].ServiceList = _resourcePackages[j].ServicePoolList;
                            }
                        }
                        #endregion
                        // The panel was cleared above, so these same control instances can be
                        // added to it again.
                        SpTopicResouseList.Children.Add(cachedPackages[i]);
                    }
                    //如何 原来所有的资源包没有展开则需要展开第一个试卷
                    if (anyExpanded == false)
                    {
                        cachedPackages[0].epResoucePackage.IsExpanded = true;
                    }
                }
                else
                {
                    _ucResPackageList = new List<UcResourcePackage>();//重新初始化
                    for (int i = 0; i < _resourcePackages.Count; i++)
                    {
                        // Each control is built from its package's already filtered topics, so it
                        // shows only the current topic type.
                        _ucResourcePackage = new UcResourcePackage(_resourcePackages[i].ListExamTopic);
                        _ucResourcePackage.ResPackageId = _resourcePackages[i].ResPackageId;
                        _ucResourcePackage.ResourcePackageName = _resourcePackages[i].ResPackageName;
                        _ucResourcePackage.DeleteResourcePackageEvent += BtnDeleteResourcePaclage_Click;

                        #region <<设置服务列表>>
                        _ucResourcePackage.ServiceList = _resourcePackages[i].ServicePoolList;
                        _ucResPackageList.Add(_ucResourcePackage);
                        #endregion
                        // On a fresh build the first package is opened by default.
                        if (i == 0)
                        {
                            _ucResourcePackage.epResoucePackage.IsExpanded = true;
                        }
                        SpTopicResouseList.Children.Add(_ucResourcePackage);
                    }
                    //缓存相应题型的资源包列表
                    CacheManager.SetCacheTopicResPackage(_topicType == "" ? AllType : _topicType,_ucResPackageList);
                }

 
            }
        }

        /// <summary>
        /// 绑定题型切换按钮
        /// </summary>
        private void BindTopicTypeButton()
        {
                _ucTopicTypesButtonList = new List<UcTopicTypeButton>();//重新初始化
                spTopicType.Children.Clear();

                #region <<不限>>
                // The 不限 button carries an empty TopicTypeStr, which clears the filter when
                // clicked, and starts highlighted because the filter starts empty after
                // ResetResList.
                _ucTopicTypesButton = new UcTopicTypeButton();
                _ucTopicTypesButton.ContentStr = "不限";
                _ucTopicTypesButton.TopicTypeStr = "";
                _ucTopicTypesButton.ButtonClickEvent += BtnTopicType_Click;
                _ucTopicTypesButton.SetBlueBtnStyle(_ucTopicTypesButton);
                spTopicType.Children.Add(_ucTopicTypesButton);
                _ucTopicTypesButtonList.Add(_ucTopicTypesButton);
                #endregion

                #region <<其他题型>>
                // _topicTypesList must already be loaded; it is set only when GetResource took its
                // uncached branch.
                for (int i = 0; i < _topicTypesList.Count; i++)
                {
                    // Reassigning the static field on each pass leaves it pointing at the last
                    // button, which is all Initi's null check needs.
                    _ucTopicTypesButton = new UcTopicTypeButton();
                    _ucTopicTypesButton.ContentStr = _topicTypesList[i].TopicTypeName;
                    _ucTopicTypesButton.TopicTypeStr = _topicTypesList[i].EnumString;
                    _ucTopicTypesButton.ButtonClickEvent += BtnTopicType_Click;
                    spTopicType.Children.Add(_ucTopicTypesButton);
                    _ucTopicTypesButtonList.Add(_ucTopicTypesButton);
                }
                #endregion

        }

        /// <summary>
        /// 获取资源集合查询条件
        /// </summary>
        /// <returns></returns>
        private ResourceQueryOption GetResourceQueryInfo()
        {
            ResourceQueryOption queryOption = new ResourceQueryOption();
            queryOption.UserName = GlobalVar.UserInfo.UserName;
            queryOption.ProductUid = ProductInfo.ProductUid;//产品标识
            queryOption.ProductId = ProductInfo.ProductId.ToString();//产品id
            queryOption.ResourceType = "1";//资源类型（专项1，普通2，智能3）
            // An empty string here means no topic filter.
            queryOption.TopicType = _topicType; //默认查询所有题型
            return queryOption;
        }
        #endregion

        #region "ButtonEvent"
        /// <summary>
        /// 相应页面装在事件
        /// </summary>
        private void PageSpecialList_Loaded(object sender, RoutedEventArgs e)
        {
            // The page is registered with QuickReturn under its type name before the data loads.
            QuickReturn.AddSite(this.GetType().Name, this);
            NoticeProxy.GetInstance().ShowWaitPop(false, "");
            Initi();
        }

        /// <summary>
        /// 激活服务校验码成功处理
        /// </summary>
        private void UcPurchasedResources_SucceeceEvent(object sender, EventArgs e)
        {
            // Resetting first makes Initi fetch the newly activated packages and rebuild the topic
            // buttons with no filter.
            ResetResList();
            Initi();
        }

        /// <summary>
        /// 题型按卡
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnTopicType_Click(object sender, ButtonClickArgs e)
        {
            UcTopicTypeButton clickedButton = (UcTopicTypeButton)sender;
            // Every button is reset first so only the clicked one stays highlighted.
            for (int i = 0; i < _ucTopicTypesButtonList.Count; i++)
            {
                _ucTopicTypesButtonList[i].ResetQuesTypeBtnStyle(_ucTopicTypesButtonList[i]);
            }
            clickedButton.SetBlueBtnStyle(clickedButton);
            // Only the packages are reloaded; the buttons are not rebuilt, which keeps the
            // highlight just set.
            _topicType = e.TopicTypeStr;
            GetResource();
            BindPracticePaper();
        }

        /// <summary>
        /// 激活服务校验码按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcPurchasedResources_ProServerEvent(object sender, ProServerEventArgs e)
        {
            int newStudyCardState;
            int jsonState;
            StudyCard retResult = UserRequest.SubscribeByStudyCode(GlobalVar.UserInfo.UserName, e.CardNumber, e.VerificationCode, out newStudyCardState,out jsonState);
            // A nonzero jsonState marks failure; the matching message is shown in the purchase
            // control's own error text and nothing is reloaded.
            if (jsonState != 0)
            {
                string errorMessage = CommHelper.GetPurchaseErrorMessage(jsonState);
                e.UcPurchasedResources.tbErrorMessage.Text = errorMessage;
            }
            else
            {
                // The reset happens before the dialog, so whichever load runs next fetches the
                // newly activated package from the server.
                ResetResList();//刷新资源包列表

                StringBuilder tipMessage = new StringBuilder();
                tipMessage.Append("恭喜您已成功激活学习服务！\r\n\r\n\r\n");
                tipMessage.Append("您可以使用");
                tipMessage.Append(retResult.ResPackageName+ "试卷资源，进行");
                // Each service name gets a trailing '、' and TrimEnd strips the last one; e.g.
                // services A and B give '进行A、B、', trimmed to '进行A、B' before '。' is added. With no
                // services the sentence ends right after 进行.
                for (int i = 0; i < retResult.Services.Count; i++)
                {
                    tipMessage.Append(retResult.Services[i].ServiceName + "、");
                }
                string tipMessageStr = tipMessage.ToString().TrimEnd('、');
                tipMessageStr += "。\r\n\r\n\r\n";
                // Dispatcher.Invoke runs the dialog synchronously on the UI thread.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MyMessageBox tipMessageBox = new MyMessageBox(tipMessageStr, "提示", MyMessageBoxButtons.YesNo);
                    tipMessageBox.icon.Source = new BitmapImage(new Uri("../Images/tick.png", UriKind.RelativeOrAbsolute));
                    tipMessageBox.icon.VerticalAlignment = VerticalAlignment.Top;
                    tipMessageBox.BtnOk.Content = "关闭提示";
                    tipMessageBox.BtnCancel.Content = "开始学习";
                    tipMessageBox.Width = 400;
                    tipMessageBox.ShowDialog();
                    // The page is rebuilt only when the result is not Yes and the window was not
                    // closed by its close button; otherwise the current content stays even though
                    // the cache was already reset.
                    if (tipMessageBox.Result != MessageBoxResults.Yes && !tipMessageBox.IsClickCloseButton)
                    {
                        Initi();
                    }
                }));
            }
        }

        /// <summary>
        /// 删除试卷包资源
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnDeleteResourcePaclage_Click(object sender, DeleteResourcePackageArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                // Nothing is deleted unless the user confirms with Yes.
                MyMessageBox tipMessageBox = new MyMessageBox("是否删除资源包？", "提示", MyMessageBoxButtons.YesNo);
                tipMessageBox.ShowDialog();
                if (tipMessageBox.Result == MessageBoxResults.Yes)
                {
                    // On a successful server delete the caches are reset and the whole page
                    // rebuilt; on failure the list is left as is and an error box is shown.
                    if (UserRequest.DeleteUserExamStatus(GlobalVar.UserInfo.UserName, e.ResPackageId,1))
                    {
                        ResetResList();
                        Initi();
                    }
                    else
                    {
                        tipMessageBox = new MyMessageBox("删除失败！", "提示", MyMessageBoxButtons.Ok);
                        tipMessageBox.ShowDialog();
                        return;
                    }
                }
                else
                {
                    return;
                }
            }));
        }

        /// <summary>
        /// 续费获取校验码
        /// </summary>
        private void btnRenew_Click(object sender, RoutedEventArgs e)
        {
            // The renewal address is read from the application config, section linkers, key
            // DGWebsite, and opened in the browser.
            string renewUrl = CommHelper.ReadAppConfig("linkers", "DGWebsite");
            CommHelper.OpenUrlInBrowser(renewUrl, true, "");
        }
        #endregion
    }
}
