/*
 * A WPF user control that saves a snapshot of a given grid and hands it to listeners for sharing
 * to one of several social platforms. The grid and the record id are fixed at construction.
 * Hovering over or clicking the main share button shows or hides a panel of platform buttons. Each
 * platform button goes through CommShareClick, which toggles the panel and renders the grid into a
 * GIF named after the record id. It then raises ShareClick with the platform type and the file
 * path.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using SimWanClient.mileFen.Dalrelio.Common;
using System.Windows.Input;
using SimUtils.ImageQuantization;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using SimUtils;
using System.Threading;
using System.Windows.Media.Imaging;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// 分享分享页面
    /// </summary>
    public partial class UcShare : UserControl
    {
        /// <summary>
        /// 分享事件
        /// </summary>
        public event EventHandler<ShareEventArgs> ShareClick;

        /// <summary>
        /// grid
        /// </summary>
        private Grid _grid;

        /// <summary>
        /// 战绩唯一ID
        /// </summary>
        private string _recordId;

        /// <summary>
        /// 唯一线程事件
        /// </summary>
        private ManualResetEvent _waitEvent = new ManualResetEvent(false);

        /// <summary>
        /// 构造函数
        /// </summary>
        public UcShare(Grid grid, string recordId)
        {
            // The named buttons and the panel come from InitializeComponent, so Initialize must
            // run after it to attach handlers to them.
            InitializeComponent();
            _grid = grid;
            _recordId = recordId;
            Initialize();
        }

        /// <summary>
        /// 初始化
        /// </summary>
        private void Initialize()
        {
            // The main share button toggles on click and shows or hides on hover, while the five
            // platform buttons all route into CommShareClick with their own EnumShare value.
            this.btnShare.Click += new RoutedEventHandler(btnShareMore_Click);
            this.btnShare.MouseEnter += new MouseEventHandler(btnShareMore_MouseEnter);
            this.btnShare.MouseLeave += new MouseEventHandler(btnShareMore_MouseLeave);
            this.BtnShare_Sina.Click += new RoutedEventHandler(BtnShare_Sina_Click);
            this.BtnShare_Tx.Click += new RoutedEventHandler(BtnShare_Tx_Click);
            this.BtnShare_Renren.Click += new RoutedEventHandler(BtnShare_Renren_Click);
            this.BtnShare_Kaixin.Click += new RoutedEventHandler(BtnShare_Kaixin_Click);
            this.BtnShare_QQZone.Click += new RoutedEventHandler(BtnShare_QQZone_Click);
        }

        /// <summary>
        /// 打印grid面板
        /// </summary>
        private string PrintScreen(Grid grid, string recordId)
        {
            string picPath = string.Empty;
            // Snapshots go under the application's base directory, keyed by record id, so they
            // persist between runs.
            string shareImgFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\UserData\UserShareImg");
            // Dispatcher.Invoke runs the block synchronously on the UI thread, which rendering the
            // grid requires; picPath is assigned inside, so the return after Invoke sees the final
            // value.
            this.Dispatcher.Invoke(new Action(() =>
                {
                    if (!Directory.Exists(shareImgFolder))
                    {
                        Directory.CreateDirectory(shareImgFolder);
                    }
                    picPath = string.Format("{0}/{1}.gif", shareImgFolder, recordId);
                    // An existing file for the same record id is reused without rendering again,
                    // so later changes to the grid do not reach it.
                    if (!File.Exists(picPath))
                    {
                        // Any failure while rendering or saving is swallowed, and picPath is still
                        // returned even though no file may have been written.
                        try
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                PngBitmapEncoder encoder = new PngBitmapEncoder();
                                // The pixel size is the grid's actual size truncated to integers
                                // at 96 DPI, so a 640.7 by 480.2 layout gives a 640 by 480 bitmap.
                                RenderTargetBitmap render = new RenderTargetBitmap((int)grid.ActualWidth, (int)grid.ActualHeight, 96, 96, PixelFormats.Pbgra32);
                                render.Render(grid);
                                encoder.Frames.Add(BitmapFrame.Create(render));
                                // The render is encoded as PNG into memory so that System.Drawing
                                // can load it as an Image for quantization.
                                encoder.Save(ms);
                                System.Drawing.Image imgFromStream = System.Drawing.Image.FromStream(ms);
                                // The quantizer reduces the image to a palette, since GIF stores
                                // only indexed colour.
                                OctreeQuantizer quantizer = new OctreeQuantizer(255, 8);
                                using (imgFromStream)
                                using (Bitmap quantized = quantizer.Quantize(imgFromStream))
                                {
                                    quantized.Save(picPath, ImageFormat.Gif);
                                }
                            }
                        }
                        catch (Exception) { }
                    }
                }));
            return picPath;
        }

        /// <summary>
        /// 展示分享选项
        /// </summary>
        private void DisplayShareMore()
        {
            // Any state other than Hidden, including Collapsed, counts as shown, so the panel
            // becomes Hidden.
            if (this.shareComboBox.Visibility == Visibility.Hidden)
                this.shareComboBox.Visibility = Visibility.Visible;
            else
                this.shareComboBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 通用的分享点击事件
        /// </summary>
        /// <param name="sender">点击键</param>
        /// <param name="shareType">分享类型</param>
        private void CommShareClick(object sender, EnumShare shareType)
        {
            // The panel is normally visible when a platform button is clicked, so this toggle
            // hides it.
            this.DisplayShareMore();
            // The path is obtained synchronously before the event fires, so listeners receive it
            // after the file is written or the attempt has failed.
            string  picturePath = PrintScreen(this._grid, _recordId);
            ShareEventArgs arg = new ShareEventArgs(shareType, picturePath);
            this.ShareClick(sender, arg);
        }

        /// <summary>
        /// 分享开心网点击事件
        /// </summary>
        private void BtnShare_Kaixin_Click(object sender, RoutedEventArgs e)
        {
            CommShareClick(sender, EnumShare.KaiXin);
        }

        /// <summary>
        /// 分享QQ空间点击事件
        /// </summary>
        private void BtnShare_QQZone_Click(object sender, RoutedEventArgs e)
        {
            CommShareClick(sender, EnumShare.QQZone);
        }

        /// <summary>
        /// 分享人人点击事件
        /// </summary>
        private void BtnShare_Renren_Click(object sender, RoutedEventArgs e)
        {
            CommShareClick(sender, EnumShare.RenRen);
        }

        /// <summary>
        /// 分享腾讯微博点击事件
        /// </summary>
        private void BtnShare_Tx_Click(object sender, RoutedEventArgs e)
        {
            CommShareClick(sender, EnumShare.Tenxun);
        }

        /// <summary>
        /// 分享新浪微博
        /// </summary>
        private void BtnShare_Sina_Click(object sender, RoutedEventArgs e)
        {
            CommShareClick(sender, EnumShare.Sina);
        }

        /// <summary>
        /// 点击分享更多
        /// </summary>
        private void btnShareMore_Click(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the click from bubbling to parent elements.
            DisplayShareMore();
            e.Handled = true;
        }

        /// <summary>
        /// 鼠标离开分享更多
        /// </summary>
        private void btnShareMore_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the share button hides the panel regardless of its state, unlike the click
            // toggle.
            this.shareComboBox.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// 鼠标进入分享按钮
        /// </summary>
        private void btnShareMore_MouseEnter(object sender, MouseEventArgs e)
        {
            // Entering the share button always shows the panel.
            this.shareComboBox.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 鼠标离开分享项
        /// </summary>
        private void shareMouseLeave(object sender, MouseEventArgs e)
        {
            StackPanel panel = sender as StackPanel;
            // A colour with zero alpha makes the background fully transparent, clearing the grey
            // highlight that shareMouseMove sets.
            panel.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0, 0, 0, 0));
        }

        /// <summary>
        ///鼠标进入分享项
        /// </summary>
        private void shareMouseMove(object sender, MouseEventArgs e)
        {
            // The as-cast yields null for any sender that is not a StackPanel, and only StackPanel
            // senders get the opaque grey highlight.
            StackPanel panel = sender as StackPanel;
            if (panel != null)
                panel.Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0x99, 0x99, 0x99));
        }
    }
}
