/*
 * Shows the signed-in user's study plans in a grid and opens a plan's detail page when a row is
 * clicked. The plan list is fetched once through UserRequest and kept in a static field, so later
 * instances of the page bind the same list until ClearHisCache drops it. The selected row index is
 * also static, so other code can read it through GetPlanTask after the page is gone. Two one-way
 * converters turn a completion flag into a label and a brush for the grid.
 */
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using SimWanClient.mileFen.Dalrelio.Notice;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace SimWanClient.mileFen.Dalrelio.CommPage
{
    /// <summary>
    /// 学习计划页面
    /// </summary>
    public partial class PageStudyPlanList : System.Windows.Controls.Page
    {
        /// <summary>
        /// 选择计划的行号
        /// </summary>
        private static int _selectedPlanIndex = 0;
        /// <summary>
        /// Created lazily by the Option getter; BindDataGrid overwrites its user name, page size
        /// and product id before each fetch.
        /// </summary>
        private StudyTaskQueryOption _option;
        /// <summary>
        /// Shared by all instances of the page; null means the next load must query the server
        /// again.
        /// </summary>
        private static List<StudyPlan> _planList = null;
        public StudyTaskQueryOption Option
        {
            get
            {
                if (_option == null)
                {
                    _option = new StudyTaskQueryOption();
                }
                return _option;
            }
            set
            {
                _option = value;
            }
        }
        public PageStudyPlanList()
        {
            this.InitializeComponent();
            this.InitEvents();
        }

        private void InitEvents()
        {
            this.Loaded += PageStudyPlan_Loaded;
            this.Unloaded += PageStudyPlan_Unloaded;
        }

        private void BindDataGrid()
        {
            Option.UserName = GlobalVar.UserName;
            Option.PageSize = 100;
            Option.ProductUid = "ElpSimWan_mileFen_Dalrelio";
            // Only a null cache triggers a query, so a fetch that returns null is retried on the
            // next load, while an empty list is kept and not fetched again.
            if (_planList == null)
            {
                _planList = UserRequest.GetStudyTaskList(Option);
                if (_planList != null && _planList.Count > 0)
                {
                    int rows = _planList.Count;
                    for (int i = 0; i < rows; i++)
                    {
                        // Index is 1-based for display: three plans get 1, 2 and 3.
                        _planList[i].Index = i + 1;
                    }
                }
            }
            dataStudyPlanList.ItemsSource = _planList;
        }

        public static int GetPlanTask()
        {
            // Returns the grid's zero-based SelectedIndex from the last click, or 0 before any
            // click.
            return _selectedPlanIndex;
        }

        /// <summary>
        /// 清除计划列表缓存
        /// </summary>
        public static void ClearHisCache()
        {
            _planList = null;
        }
        private void PageStudyPlan_Loaded(object sender, RoutedEventArgs e)
        {
            // Registers this page instance with QuickReturn under its class name before the grid
            // is filled.
            QuickReturn.AddSite(this.GetType().Name, this);
            BindDataGrid();
        }

        private void PageStudyPlan_Unloaded(object sender, RoutedEventArgs e)
        { }

        /// <summary>
        /// 选择计划
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void txtPlan_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Stored before the switch, because the detail page replaces this one and the static
            // value is all that remains of the selection.
            _selectedPlanIndex = dataStudyPlanList.SelectedIndex;
            StudyPlan task = dataStudyPlanList.SelectedItem as StudyPlan;
            PageStudyPlanDetail detail = new PageStudyPlanDetail();
            detail.TaskId = task.TaskID;
            NoticeProxy.GetInstance().SwitchCommPage(detail);
        }
        
    }

    public class PerformanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value whose text is true in any letter case counts as done; everything else,
            // including false, becomes 未完成.
            if ((value.ToString()).Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                //完成
                return "完成";
            }
            else
                return "未完成";

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only one-way bindings are supported; a two-way binding would throw here.
            throw new NotImplementedException();
        }
    }

    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BrushConverter brushConverter = new BrushConverter();
            string color;
            if (value.ToString().Equals("true", StringComparison.OrdinalIgnoreCase))
            {
                // The same brush string UcPlanListView uses for a completed topic.
                color = "#FF669900";
            }
            else
            {
                color = "#FFFF3300";
            }
            return brushConverter.ConvertFromString(color) as Brush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
