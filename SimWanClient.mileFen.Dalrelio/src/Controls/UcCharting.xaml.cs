/*
 * Draws a line chart of exam scores from a list of PaperExamRecord. The constructor first binds
 * the scores to the series Ls. It then gives the chart a left Y axis with grid lines, fixed from 0
 * to 65, and makes that axis the series' dependent axis.
 */
using ElpSimWan.Model;
using SimWanClient.mileFen.Dalrelio.Common;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Controls.DataVisualization.Charting;


namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// UcCharting.xaml 的交互逻辑
    /// </summary>
    public partial class UcCharting : UserControl
    {
        public UcCharting(List<PaperExamRecord> listHis)
        {
            InitializeComponent();
            showLineChart(listHis);
            LinearAxis Y1Axis = new LinearAxis();
            Y1Axis.Orientation = AxisOrientation.Y;
            Y1Axis.Location = AxisLocation.Left;
            Y1Axis.ShowGridLines = true;
            Y1Axis.Minimum = 0;
            Y1Axis.Maximum = 65;
            lineChart.Axes.Add(Y1Axis);
            Ls.DependentRangeAxis = Y1Axis;

        }

        /// <summary>
        /// 绘控件
        /// </summary>
        private void showLineChart(List<PaperExamRecord> listHis)
        {
            try
            {
                List<KeyValuePair<string, double>> listScore = new List<KeyValuePair<string, double>>();
                int i = 1;
                // The list is read from its end, while the labels count up from 1. With three
                // records, the last record is labelled 第1次 and the first is labelled 第3次.
                for (int k = listHis.Count - 1; k >= 0; k--)
                {
                    var p = listHis[k];
                    string subName = string.Format("第{0}次", i);
                    // The score is formatted with N0 and parsed back, which rounds it to a whole
                    // number, so 42.6 becomes 43.
                    listScore.Add(new KeyValuePair<string, double>(subName, double.Parse(string.Format("{0:N0}", p.Score))));
                    i++;
                }
                //绑定数据
                Ls.DataContext = listScore;
            }
            catch (System.Exception ex)
            {
                // DataContext is set only after the loop, so any failure is logged and leaves the
                // chart with no data.
                ClientLog.Log.Error("考试记录" + ex.Message);
            }

        }

    }
}
