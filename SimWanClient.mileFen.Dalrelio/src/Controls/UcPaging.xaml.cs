/*
 * A WPF pager that shows a sliding window of up to four numbered page slots plus home, previous,
 * next and end buttons, and raises EventPaging after each navigation, reset and first load. Each
 * numbered button is paired with a radio button. The jump routines relabel the four buttons around
 * the target page and then check one radio, and that radio's Checked handler parses the button
 * label into _pageIndex. Bind then raises the event and sets which buttons are visible or enabled
 * from _pages, the page count cached by ShowAllCount and the first Loaded. PageSize must be set
 * and nonzero before the control loads or is reset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// 分页控件使用方法
    /// </summary>
    /// <summary>
    /// ucPageing.DataCount = 13;
    /// ucPageing.EventPaging+= new UcPaging.EventPagingHandler(UcPageing_EventPaging);
    /// ucPageing.ResetPaging(13, 2);
    /// </summary>

    /**********************************************************
     * 注:
     *  专有的Style定义未能成功，因此修改方式，直接创建变量保存，并静态创建
     * ********************************************************
     * 
     */
    public partial class UcPaging
    {
        #region 自定义委托

        /// <summary>
        /// The argument is built with no arguments when raised, so a handler that needs the page
        /// reads PageIndex and PageSize from the control.
        /// </summary>
        public delegate void EventPagingHandler(EventPagingArg e);

        #endregion 自定义委托

        #region Style定义

        /// <summary>
        /// Shared by all instances and filled once from application resources by the first
        /// constructed control; the checked slot gets the blue style and unchecked ones the white
        /// style.
        /// </summary>
        private static Style _blueStyle = null;
        private static Style _whiteStyle = null;

        #endregion Style定义

        #region 属性

        /// <summary>
        /// Setting DataCount or PageSize directly does not recompute _pages, labels or button
        /// states; ResetPaging does all of that.
        /// </summary>
        public int DataCount { get; set; }

        public int PageSize { get; set; }

        /// <summary>
        /// Rewritten by the page radios' Checked handlers from the label of the checked slot, and
        /// set to 1 by ResetPaging and the home button.
        /// </summary>
        private int _pageIndex = 1;
        public int PageIndex
        {
            get
            {
                return _pageIndex;
            }
            // The setter only stores the number; labels, the checked slot and enabled states stay
            // as they are until the next navigation or reset.
            set
            {
                _pageIndex = value;
            }
        }

        #endregion 属性

        #region 字段

        /// <summary>
        /// Cached page count refreshed by ShowAllCount and the first Loaded; slot jumps, the end
        /// button and ResetBtnState read it, so it must be current before they run.
        /// </summary>
        private int _pages;

        /// <summary>
        /// 标识是否是第一次加载控件
        /// </summary>
        private bool _isLoad = true;

        /// <summary>
        /// 默认的颜色
        /// </summary>
        private Brush _defaultColor;

        #endregion 字段

        #region 构造

        public UcPaging()
        {
            InitializeComponent();
            InitEvents();
            if (_blueStyle == null) _blueStyle = (Style)Application.Current.Resources["blue_btn"];
            if (_whiteStyle == null) _whiteStyle = (Style)Application.Current.Resources["white_btn"];
        }

        public UcPaging(int dataCount, int pageSize)
            : this()
        {
            DataCount = dataCount;
            PageSize = pageSize;
            // This runs GetLastPageIndex, so a pageSize of 0 throws DivideByZeroException here.
            ShowAllCount(dataCount);
        }

        #endregion 构造

        #region 公共方法

        /// <summary>
        /// 重新设置分页的数据，必须使用该方法，切记
        /// </summary>
        /// <param name="dataCount"></param>
        /// <param name="pageSize"></param>
        public void ResetPaging(int dataCount, int pageSize)
        {
            DataCount = dataCount;
            PageSize = pageSize;

            // Labels go back to 1..4 before slot 1 is checked so its Checked handler, if it fires,
            // parses "1"; if slot 1 was already checked no event fires, which is why _pageIndex is
            // also set directly.
            _pageIndex = 1;
            ResetBtnContent(1);
            rbtnPageNum1.IsChecked = true;
            // _pages must be refreshed before Bind, because ResetBtnState inside Bind reads it for
            // slot visibility and next/end enabling.
            ShowAllCount(dataCount);
            Bind();
            ShowAllCount(dataCount);
        }

        #endregion 公共方法

        #region 私有方法

        private void ShowAllCount(int dataCount)
        {
            // Collapses the navigation panel when there is at most one page; the counts are still
            // written to the text blocks.
            if (GetLastPageIndex() <= 1)
            {
                spMain.Visibility = Visibility.Collapsed;
            }
            else
            {
                spMain.Visibility = Visibility.Visible;
            }
            _pages = GetLastPageIndex();
            rPageCount.Text = _pages.ToString();
            rRecordCount.Text = dataCount.ToString();
        }

        /// <summary>
        /// 得到总页数
        /// </summary>
        /// <returns></returns>
        private int GetLastPageIndex()
        {
            // Ceiling division: 13 records with PageSize 2 gives 13 % 2 = 1, so 13 / 2 + 1 = 7
            // pages; 0 records gives 0 pages; PageSize 0 throws DivideByZeroException.
            return DataCount % PageSize == 0 ? (DataCount / PageSize) : (DataCount / PageSize + 1);
        }

        #region 私有方法

        /// <summary>
        /// 绑定数据
        /// </summary>
        private void Bind()
        {
            // The event is raised before the buttons are refreshed, so subscribers see the new
            // PageIndex while enabled states still reflect the previous page.
            RaisePagingEvent();
            RefreshThis();
        }

        /// <summary>
        /// 触发事件
        /// </summary>
        private void RaisePagingEvent()
        {
            if (EventPaging != null)
                EventPaging(new EventPagingArg());
        }

        /// <summary>
        /// 刷新
        /// </summary>
        private void RefreshThis()
        {
            // Hidden rather than Collapsed keeps the control's layout space when there is no data;
            // button states are then left untouched.
            if (DataCount == 0)
            {
                Visibility = Visibility.Hidden;
            }
            else
            {
                Visibility = Visibility.Visible;
                ResetBtnState();
            }
        }

        /// <summary>
        /// 重置按钮的文本
        /// </summary>
        /// <param name="firstNum"></param>
        private void ResetBtnContent(int firstNum)
        {
            // Only the first label is compared; when it already matches, the other three are
            // assumed to follow it and are left alone.
            if (btnFrist.Content.ToString() == firstNum.ToString()) return;
            btnFrist.Content = firstNum.ToString();
            btnSecond.Content = (firstNum + 1).ToString();
            btnThird.Content = (firstNum + 2).ToString();
            btnFourth.Content = (firstNum + 3).ToString();
        }

        /// <summary>
        /// 重置按钮的可用状态
        /// </summary>
        private void ResetBtnState()
        {
            // Next and end are enabled only while pages remain after the current one, e.g. with 7
            // pages, page 7 disables both.
            if (DataCount > 1 && _pages > _pageIndex)
            {
                btnNext.IsEnabled = true;
                btnEndPage.IsEnabled = true;
            }
            else
            {
                btnNext.IsEnabled = false;
                btnEndPage.IsEnabled = false;
            }
            // Home and previous are enabled when the current page is past the first and not above
            // DataCount.
            if (_pageIndex > 1 && _pageIndex <= DataCount)
            {
                btnHomePage.IsEnabled = true;
                btnPrevious.IsEnabled = true;
            }
            else
            {
                btnHomePage.IsEnabled = false;
                btnPrevious.IsEnabled = false;
            }

            // Slots show only as far as pages exist: with 3 pages the fourth slot collapses, with
            // 1 page only the first remains; the first slot is never hidden here.
            if (_pages > 3)
            {
                if (btnFourth.Visibility != Visibility.Visible) btnFourth.Visibility = Visibility.Visible;
            }
            else
            {
                if (btnFourth.Visibility != Visibility.Collapsed) btnFourth.Visibility = Visibility.Collapsed;
            }
            if (_pages > 2)
            {
                if (btnThird.Visibility != Visibility.Visible) btnThird.Visibility = Visibility.Visible;
            }
            else
            {
                if (btnThird.Visibility != Visibility.Collapsed) btnThird.Visibility = Visibility.Collapsed;
            }
            if (_pages > 1)
            {
                if (btnSecond.Visibility != Visibility.Visible) btnSecond.Visibility = Visibility.Visible;
            }
            else
            {
                if (btnSecond.Visibility != Visibility.Collapsed) btnSecond.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// 上一页下一页按钮事件
        /// </summary>
        /// <param name="isNext"></param>
        private void NextPreBtnClick(bool isNext)
        {
            //得到当前按钮是第几个按钮，然后在按钮四个情况下下一页和上一页
            int selBtnUsePageIndex = GetSelbtnUsePageIndex();
            // Hands off to the neighbouring slot's jump routine, which recentres the labels; slot
            // 4 always goes to slot 3 and slot 1 always to slot 2, whatever isNext is. Example: 10
            // pages, labels 3..6, page 5 on slot 3, next calls BtnFourClick, giving labels 5..8
            // with page 6 checked.
            switch (selBtnUsePageIndex)
            {
                case 4:
                    BtnThreeClick();
                    break;
                case 3:
                    if (isNext) BtnFourClick(); else BtnTwoClick();
                    break;
                case 2:
                    if (isNext) BtnThreeClick(); else BtnOneClick();
                    break;
                default:
                    BtnTwoClick();
                    break;
            }

        }
        /// <summary>
        /// Checks labels 2, 3 and 1 in that order; any other value, including a page shown on no
        /// button, is reported as slot 4.
        /// </summary>
        private int GetSelbtnUsePageIndex()
        {
            if (_pageIndex.ToString() == btnSecond.Content.ToString()) return 2;
            else if (_pageIndex.ToString() == btnThird.Content.ToString()) return 3;
            else if (_pageIndex.ToString() == btnFrist.Content.ToString()) return 1;
            else return 4;
        }

        #endregion 私有方法

        #endregion 私有方法

        #region "自定义RadioButton"

        /// <summary>
        /// 分页控件加载后触发的事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void UcPaging_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire again when the control re-enters the visual tree; the flag makes
            // this setup run only once.
            if (_isLoad)
            {
                // Captured before any slot is restyled so unchecked slots can get their original
                // foreground back; the fourth button's colour is used for all four.
                _defaultColor = btnFourth.Foreground;
                _pages = GetLastPageIndex();
                rbtnPageNum1.IsChecked = true;
                // Raises EventPaging on first load, so handlers must be attached before then to
                // receive the initial page.
                Bind();
                _isLoad = false;
            }
        }

        /// <summary>
        /// 首页事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnHomePage_Click(object sender, RoutedEventArgs e)
        {
            _pageIndex = 1;
            // Labels can shift only when there are more than four pages, so only then are they
            // reset to 1..4 before BtnOneClick checks slot 1.
            if (_pages > 4) ResetBtnContent(1);
            BtnOneClick();
            Bind();
        }

        /// <summary>
        /// 上一页事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPrevious_Click(object sender, RoutedEventArgs e)
        {
            NextPreBtnClick(false);
            Bind();
        }

        private void BtnFrist_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the already selected page does nothing and raises no event.
            if (rbtnPageNum1.IsChecked == true) return;
            BtnOneClick();
            Bind();
        }

        private void BtnSecond_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnPageNum2.IsChecked == true) return;
            BtnTwoClick();
            Bind();
        }

        private void BtnThird_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnPageNum3.IsChecked == true) return;
            BtnThreeClick();
            Bind();
        }

        private void BtnFourth_Click(object sender, RoutedEventArgs e)
        {
            if (rbtnPageNum4.IsChecked == true) return;
            BtnFourClick();
            Bind();
        }

        private void BtnNext_Click(object sender, RoutedEventArgs e)
        {
            NextPreBtnClick(true);
            Bind();
        }

        private void BtnEndPage_Click(object sender, RoutedEventArgs e)
        {
            int lastIndex = GetLastPageIndex();
            // With more than four pages the window is relabelled to end on the last page: 10 pages
            // gives labels 7..10, BtnFourClick finds 7 + 3 not below 10 and checks slot 4, page
            // 10. With 0 or 1 pages no slot changes but Bind still runs.
            if (lastIndex > 4)
            {
                ResetBtnContent(_pages - 3);
                BtnFourClick();
            }
            else if (lastIndex == 2)
                BtnTwoClick();
            else if (lastIndex == 3)
                BtnThreeClick();
            else if (lastIndex == 4)
                BtnFourClick();
            Bind();
        }
        private void RbtnPageNum4_Checked(object sender, RoutedEventArgs e)
        {
            // The same handler serves Checked and Unchecked, so IsChecked tells which happened; a
            // null state changes nothing.
            if (rbtnPageNum4.IsChecked == true)
            {
                btnFourth.Style = _blueStyle;
                btnFourth.Foreground = Brushes.White;
                // The page number comes from this slot's label, so callers must relabel before
                // checking the radio.
                _pageIndex = int.Parse(btnFourth.Content.ToString().Trim());
            }
            else if (rbtnPageNum4.IsChecked == false)
            {
                btnFourth.Style = _whiteStyle;
                btnFourth.Foreground = _defaultColor;
            }
        }
        private void RbtnPageNum3_Checked(object sender, RoutedEventArgs e)
        {
            if (rbtnPageNum3.IsChecked == true)
            {
                btnThird.Style = _blueStyle;
                btnThird.Foreground = Brushes.White;
                _pageIndex = int.Parse(btnThird.Content.ToString().Trim());
            }
            else if (rbtnPageNum3.IsChecked == false)
            {
                btnThird.Style = _whiteStyle;
                btnThird.Foreground = _defaultColor;
            }
        }
        private void RbtnPageNum2_Checked(object sender, RoutedEventArgs e)
        {
            if (rbtnPageNum2.IsChecked == true)
            {
                btnSecond.Style = _blueStyle;
                btnSecond.Foreground = Brushes.White;
                _pageIndex = int.Parse(btnSecond.Content.ToString().Trim());
            }
            else if (rbtnPageNum2.IsChecked == false)
            {
                btnSecond.Style = _whiteStyle;
                btnSecond.Foreground = _defaultColor;
            }
        }

        private void RbtnPageNum1_Checked(object sender, RoutedEventArgs e)
        {
            if (rbtnPageNum1.IsChecked == true)
            {
                btnFrist.Style = _blueStyle;
                btnFrist.Foreground = Brushes.White;
                _pageIndex = int.Parse(btnFrist.Content.ToString().Trim());
            }
            else if (rbtnPageNum1.IsChecked == false)
            {
                btnFrist.Style = _whiteStyle;
                btnFrist.Foreground = _defaultColor;
            }
        }
        #endregion

        #region 跳页Click事件

        /// <summary>
        /// WPF raises Checked only on a change to checked, so the radio set right after this call
        /// must have been cleared by it for its handler to recompute _pageIndex and restyle, even
        /// when the same slot is picked again.
        /// </summary>
        private void UncheckAllPageBtn()
        {

            rbtnPageNum5.IsChecked = true;
        }

        /// <summary>
        /// Goes to the fourth label's page (first + 3) and recentres: with 10 pages and labels
        /// 1..4, 1 + 4 &lt; 10 gives labels 3..6 with slot 2 (page 4) checked; with 5 pages, 1 + 3
        /// &lt; 5 gives labels 2..5 and slot 3; otherwise slot 4 is checked unchanged.
        /// </summary>
        private void BtnFourClick()
        {
            UncheckAllPageBtn();
            int firstNum = int.Parse(btnFrist.Content.ToString().Trim());
            if (firstNum + 4 < _pages)
            {
                ResetBtnContent(firstNum + 2);
                rbtnPageNum2.IsChecked = true;
            }
            else if (firstNum + 3 < _pages)
            {
                ResetBtnContent(firstNum + 1);
                rbtnPageNum3.IsChecked = true;
            }
            else
                rbtnPageNum4.IsChecked = true;
        }

        /// <summary>
        /// Goes to the third label's page (first + 2); while a page lies beyond the fourth label
        /// the window shifts by one onto slot 2, e.g. labels 1..4 of 10 pages become 2..5 with page
        /// 3 checked.
        /// </summary>
        private void BtnThreeClick()
        {
            UncheckAllPageBtn();
            int firstNum = int.Parse(btnFrist.Content.ToString().Trim());
            if (firstNum + 3 < _pages)
            {
                ResetBtnContent(firstNum + 1);
                rbtnPageNum2.IsChecked = true;
            }
            else
                rbtnPageNum3.IsChecked = true;
        }

        /// <summary>
        /// Goes to the first label's page, shifting the window back by up to two: first label 5
        /// gives labels 3..6 with slot 3 checked, label 2 gives 1..4 with slot 2, label 1 keeps
        /// slot 1.
        /// </summary>
        private void BtnOneClick()
        {
            UncheckAllPageBtn();
            int firstNum = int.Parse(btnFrist.Content.ToString().Trim());
            if (firstNum >= 3)
            {
                ResetBtnContent(firstNum - 2);
                rbtnPageNum3.IsChecked = true;
            }
            else if (firstNum >= 2)
            {
                ResetBtnContent(firstNum - 1);
                rbtnPageNum2.IsChecked = true;
            }
            else
                rbtnPageNum1.IsChecked = true;
        }

        /// <summary>
        /// Goes to the second label's page (first + 1), shifting back by one unless the window
        /// starts at 1, e.g. labels 4..7 become 3..6 with page 5 on slot 3.
        /// </summary>
        private void BtnTwoClick()
        {
            UncheckAllPageBtn();
            int firstNum = int.Parse(btnFrist.Content.ToString().Trim());
            if (firstNum >= 2)
            {
                ResetBtnContent(firstNum - 1);
                rbtnPageNum3.IsChecked = true;
            }
            else
                rbtnPageNum2.IsChecked = true;
        }

        #endregion

        #region 事件

        /// <summary>
        /// Raised by Bind after every navigation, reset and the first load.
        /// </summary>
        public event EventPagingHandler EventPaging;

        #endregion 事件

        #region 方法

        /// <summary>
        /// Called right after InitializeComponent, which creates the named buttons; each page
        /// radio's Checked and Unchecked share one handler.
        /// </summary>
        private void InitEvents()
        {
            Loaded += new RoutedEventHandler(UcPaging_Loaded);
            btnHomePage.Click += new RoutedEventHandler(BtnHomePage_Click);
            btnPrevious.Click += new RoutedEventHandler(BtnPrevious_Click);
            btnFrist.Click += new RoutedEventHandler(BtnFrist_Click);
            btnSecond.Click += new RoutedEventHandler(BtnSecond_Click);
            btnThird.Click += new RoutedEventHandler(BtnThird_Click);
            btnFourth.Click += new RoutedEventHandler(BtnFourth_Click);
            btnNext.Click += new RoutedEventHandler(BtnNext_Click);
            btnEndPage.Click += new RoutedEventHandler(BtnEndPage_Click);
            rbtnPageNum1.Checked += new RoutedEventHandler(RbtnPageNum1_Checked);
            rbtnPageNum1.Unchecked += new RoutedEventHandler(RbtnPageNum1_Checked);
            rbtnPageNum2.Checked += new RoutedEventHandler(RbtnPageNum2_Checked);
            rbtnPageNum2.Unchecked += new RoutedEventHandler(RbtnPageNum2_Checked);
            rbtnPageNum3.Checked += new RoutedEventHandler(RbtnPageNum3_Checked);
            rbtnPageNum3.Unchecked += new RoutedEventHandler(RbtnPageNum3_Checked);
            rbtnPageNum4.Checked += new RoutedEventHandler(RbtnPageNum4_Checked);
            rbtnPageNum4.Unchecked += new RoutedEventHandler(RbtnPageNum4_Checked);
        }

        #endregion 方法
    }
}
