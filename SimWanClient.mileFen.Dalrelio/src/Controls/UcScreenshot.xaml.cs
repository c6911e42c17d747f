/*
 * Implements a screenshot picker in which a fixed-aspect frame sits over a background image, and
 * the frame's contents are cropped into croppedImage and shown in imgShow. The frame's position is
 * the width of LeftGrid and the height of TopGrid, and its size is CenterGrid's size. Mouse
 * handlers move or resize the frame and then capture again. IsUsingGdi32dll chooses the capture
 * path: GetImg renders RectBg once into a cached screenSnapshot and crops from it, while
 * GetImgUseAPI copies the matching rectangle straight from the desktop with BitBlt. btnOK_Click
 * makes sure a crop exists, writes it as a PNG into Resources/Temp and leaves the file path in
 * SaveImgName.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Runtime.InteropServices;//需引用这个命名空间  
using System.Drawing.Imaging;
using System.Drawing;
using SimWanClient.mileFen.Dalrelio.Common;
using Point = System.Windows.Point;


namespace SimWanClient.mileFen.Dalrelio.Controls
{
    /// <summary>
    /// 利用GDI+进行截屏
    /// </summary>
    internal class NativeMethods
    {
        /// <summary>
        /// Handle of the desktop window; SaveScreen uses it both to get the desktop device context
        /// and to release that context.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        public static extern IntPtr GetWindowDC(IntPtr hwnd);

        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        public static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// Copies a block of pixels between device contexts; SaveScreen passes SourceCopy as dwRop,
        /// so desktop pixels go into the bitmap's context unchanged.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern UInt64 BitBlt(IntPtr hDestDC,
            int x,
            int y,
            int nWidth,
            int nHeight,
            IntPtr hSrcDC,
            int xSrc,
            int ySrc,
            int dwRop);
    }

    /// <summary>
    /// 屏幕截取
    /// </summary>
    public partial class UcScreenshot
    {
        /// <summary>
        /// 水平分辨率
        /// </summary>
        private const double dpiX = 96d;

        /// <summary>
        /// 垂直分辨率
        /// </summary>
        private const double dpiY = 96d;

        /// <summary>
        /// 对话框当前高度
        /// </summary>
        private int thisHeight = 0; 

        /// <summary>
        /// 对话框当前宽度
        /// </summary>
        private int thisWidth = 0; 

        /// <summary>
        /// Left面板宽度
        /// </summary>
        private double centerLeftWidth = 150; 

        /// <summary>
        /// Top面板高度
        /// </summary>
        private double topHeight = 50; 

        /// <summary>
        /// 是否拖动截取框
        /// </summary>
        private bool isDraging = false; 

        /// <summary>
        /// 是否拖动具体边
        /// </summary>
        private bool isMoveDrag = false; 

        /// <summary>
        /// 鼠标拖动点
        /// </summary>
        private Point oldPoint = new Point(); 

        /// <summary>
        /// 拖动边时的坐标点
        /// </summary>
        private Point movePoint = new Point();

        /// <summary>
        /// 起点
        /// </summary>
        private Point origin = new Point(0, 0);

        /// <summary>
        /// 是否使用GDI32DLL
        /// </summary>
        private bool isUsingGdi32dll = false;
        /// <summary>
        /// Chooses the capture path at every capture site: false crops the cached rendering of
        /// RectBg through GetImg, true copies live desktop pixels through GetImgUseAPI.
        /// </summary>
        public bool IsUsingGdi32dll {
            get { return isUsingGdi32dll; }
            set { isUsingGdi32dll = value; }
        }

        /// <summary>
        /// 截图结果图片.
        /// </summary>
        public BitmapSource ShowImage {
            // The backing field is replaced on every capture, and GetImg and GetImgUseAPI read it
            // back through this getter to set imgShow.Source.
            get { return showImage; }
            set { showImage = value; }
        }

        /// <summary>
        /// 是否连续截取
        /// </summary>
        private bool needContinuous = false;
        /// <summary>
        /// When true, every mouse move while the frame is dragged triggers a desktop capture
        /// through GetImgUseAPI, whatever IsUsingGdi32dll says.
        /// </summary>
        public bool NeedContinuous {
            get { return needContinuous; }
            set { needContinuous = value; }
        }

        /// <summary>
        /// 保存的图片名字
        /// </summary>
        private string saveImgName = "HeadImg";
        /// <summary>
        /// Starts as a bare name used by CopyFromScreenSnapshot; after btnOK_Click it holds the
        /// full path of the PNG just written.
        /// </summary>
        public string SaveImgName {
            get { return saveImgName; }
            set { saveImgName = value; }
        }

        /// <summary>
        /// 保存图片的高度
        /// </summary>
        private int saveImgHeight = 154;
        /// <summary>
        /// The setter stores the value minus 7, so the getter does not return what was set: setting
        /// 154 reads back 147. DragImgRect writes the frame height here, which makes the saved crop
        /// 7 units shorter than the visible frame.
        /// </summary>
        public int SaveImgHeight {
            get { return saveImgHeight; }
            set { saveImgHeight = value - 7; }
        }

        /// <summary>
        /// 保存图片的宽度
        /// </summary>
        private int saveImgWidth = 123;
        /// <summary>
        /// Works like SaveImgHeight but subtracts 5: setting 123 stores 118, the width that
        /// SaveSelectImg and SaveScreen crop.
        /// </summary>
        public int SaveImgWidth {
            get { return saveImgWidth; }
            set { saveImgWidth = value - 5; }
        }

        /// <summary>
        /// 最小图片宽和高
        /// </summary>
        private int minImgHeight = 154;
        /// <summary>
        /// Copied from the save size on load; DragImgRect uses this pair as the fixed aspect ratio
        /// and, less 30, as the smallest frame size.
        /// </summary>
        private int minImgWidth = 123;

        /// <summary>
        /// 截图的地址
        /// </summary>
        private string screenImage;
        /// <summary>
        /// Passed to CommHelper.GetImage on load to fill the background brush that the frame sits
        /// over.
        /// </summary>
        public string ScreenImage {
            get { return screenImage; }
            set { screenImage = value; }
        }

        /// <summary>
        /// 保存检查通过的图片源
        /// </summary>
        private Bitmap croppedImage;

        /// <summary>
        /// 屏幕快照
        /// </summary>
        private Bitmap screenSnapshot;

        /// <summary>
        /// 截图Image控件的图片
        /// </summary>
        private BitmapSource showImage;


        public UcScreenshot()
        {
            //初始化页面对象
            InitializeComponent();
        }

        /// <summary>
        /// 加载图片，窗体缩放，让图片缩放
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageUC_Loaded(object sender, RoutedEventArgs e)
        {

            try
            {
                //加载背景
                ImgBg.ImageSource = CommHelper.GetImage(ScreenImage);
                //截取中间和左边的宽度
                LeftGrid.Width = new GridLength(centerLeftWidth);
                //截取上面和下面的高度
                TopGrid.Height = new GridLength(topHeight);
               
                //保存当前的高和宽
                thisHeight = (int)Height;
                // The control size is cached here, and DragImgRect bounds the frame by these
                // cached values, so it does not see later resizes.
                thisWidth = (int)Width;
                //设置主Grid面板的高和宽
                maiGridPanel.Height = Height;
                maiGridPanel.Width = Width;
                //保存图片的高度和宽度
                minImgHeight = saveImgHeight;
                minImgWidth = saveImgWidth;
                
                // Takes the first crop once the background and panel sizes are in place.
                LoadGetImg();
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// 第一次截图
        /// </summary>
        public void LoadGetImg()
        {
            // Runs only while no crop exists, so calls after a successful capture do nothing; it
            // blocks the UI thread for 200 ms before capturing.
            if (croppedImage == null)
            {

                //默认为假
                isMoveDrag = false;
                //设置截取框是否拖动为假
                isDraging = false;
                //线程休眠
                System.Threading.Thread.Sleep(200);
                //获取截取后的图片
                if (!isUsingGdi32dll)
                {
                    GetImg();
                }
                else
                    GetImgUseAPI(false);
                //使图片获取焦点
                imgShow.Focusable = true;
                imgShow.Focus();
            }


        }

        /// <summary>
        /// 获取整个界面的图片
        /// </summary>
        private void GetMainGridImg()
        {
            // Renders RectBg at 96 dpi and writes it as chart.png in the current directory;
            // File.Create overwrites any existing file.
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)RectBg.ActualWidth,
                 (int)RectBg.ActualHeight * 2, dpiX, dpiY, PixelFormats.Pbgra32);
            bmp.Render(RectBg);

            string filePath = Environment.CurrentDirectory + "/chart.png";
            string ext = System.IO.Path.GetExtension(filePath).ToLower();
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bmp));
            using (var stream = System.IO.File.Create(filePath))
            {
                encoder.Save(stream);
                stream.Close();
            }
        }

        /// <summary>
        /// 对控件进行渲染
        /// </summary>
        /// <param name="element">UIElement</param>
        private RenderTargetBitmap DoRenderBitmap(FrameworkElement element)
        {
            int width = (int)element.ActualWidth;
            int height = (int)element.ActualHeight;
            // Drawing the element through a VisualBrush into a new DrawingVisual places its
            // content at (0, 0), so the bitmap holds only the element and not its offset inside
            // its parent.
            VisualBrush vb = new VisualBrush(element);
            DrawingVisual drawingVisual = new DrawingVisual();
            DrawingContext drawingContext = drawingVisual.RenderOpen();
            drawingContext.DrawRectangle(vb, null, new Rect(0, 0, width, height));
            drawingContext.Close();
            // At 96 dpi one device-independent unit is one pixel, so the frame's layout
            // coordinates address the same pixels in the snapshot; sizes are truncated, so 799.6
            // becomes 799.
            RenderTargetBitmap rtb = new RenderTargetBitmap(width, height, dpiX, dpiY, PixelFormats.Default);
            RenderOptions.SetBitmapScalingMode(rtb, BitmapScalingMode.LowQuality);
            rtb.Render(drawingVisual);
            return rtb;

        }

        /// <summary>
        /// 截取范围的图片
        /// </summary>
        /// <param name="region">屏幕范围</param>
        /// <param name="isSave"></param>
        /// <returns>BitmapSource</returns>
        private BitmapSource CopyFromScreenSnapshot(Rect region, bool isSave)
        {
            // Copies the region of the snapshot to the origin of a new bitmap of the same size. For
            // example, region (152, 52, 123, 154) gives a 123 x 154 image read from pixel 152, 52.
            // Returns null while no snapshot exists.
            System.Drawing.Rectangle sourceRect = ImageHelp.ToRectangle(region);
            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, sourceRect.Width, sourceRect.Height);
            if (screenSnapshot != null)
            {
                Bitmap catchedScreen = new Bitmap(sourceRect.Width, sourceRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(catchedScreen))
                {
                    g.DrawImage(screenSnapshot, destRect, sourceRect, System.Drawing.GraphicsUnit.Pixel);
                    g.Dispose();
                }
                //保存文件
                if (isSave)
                    catchedScreen.Save(saveImgName +  ".png", System.Drawing.Imaging.ImageFormat.Png);
                // When isSave is set, the PNG above is named saveImgName plus .png; with the
                // default name that is HeadImg.png, relative to the current directory.
                return ImageHelp.ToBitmapSource(catchedScreen);
            }
            else
                return null;


        }

        /// <summary>
        /// 主截图方法，利用第一次截图成功的图片进行截取
        /// </summary>
        /// <param name="region">截取对象.</param>
        /// <returns>返回位图</returns>
        private Bitmap CopyBitmapFromScreenSnapshot(Rect region)
        {
            // Same crop as above, but returns the Drawing bitmap itself so the caller keeps it as
            // croppedImage.
            System.Drawing.Rectangle sourceRect = ImageHelp.ToRectangle(region);
            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, sourceRect.Width, sourceRect.Height);
            if (screenSnapshot != null)
            {
                Bitmap catchedScreen = new Bitmap(sourceRect.Width, sourceRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (Graphics g = Graphics.FromImage(catchedScreen))
                {
                    g.DrawImage(screenSnapshot, destRect, sourceRect, System.Drawing.GraphicsUnit.Pixel);
                    g.Dispose();
                }
                // The caller gets the bitmap itself; SaveSelectImg stores it as croppedImage,
                // which btnOK_Click later writes to disk.
                return catchedScreen;
            }
            // Without a snapshot the result is null, which clears croppedImage in SaveSelectImg.
            return null;
        }

        /// <summary>
        /// 从屏幕获取ImageSource，可设置区域
        /// </summary>
        /// <returns>BitmapSource内容</returns>
        private BitmapSource SaveSelectImg()
        {
            try
            {
                // The frame's inner area starts 2 units past the left and top panels and uses the
                // save size; for example, centerLeftWidth 200 and topHeight 80 with a save size of
                // 118 x 147 crops (202, 82, 118, 147) from the snapshot.
                Rect selectedRect = new Rect(
                centerLeftWidth + 2,
                topHeight + 2,
                saveImgWidth,
                saveImgHeight);
                croppedImage = CopyBitmapFromScreenSnapshot(selectedRect);

                return ImageHelp.ToBitmapSource(croppedImage);
            }
            catch (Exception)
            {
                // Any failure while cropping gives null instead of an exception, so GetImg then
                // shows no image.
                return null;
            }
        }

        /// <summary>
        /// 截图并保存,利用API获取整个界面的大小
        /// </summary>
        /// <returns>截图并保存的BitmapSource</returns>
        private BitmapSource SaveScreen()
        {
            try
            {
                // The OK button is enabled before the copy, so it stays clickable even if the copy
                // below throws.
                if (!btnOK.IsEnabled)
                    btnOK.IsEnabled = true;

                // A new bitmap at the save size replaces croppedImage on every call.
                croppedImage = new Bitmap(saveImgWidth, saveImgHeight);

                // BitBlt writes into croppedImage through the HDC that this Graphics exposes. The
                // source point is the control's screen origin plus the panel sizes plus 3; for
                // example, origin (400, 300) with panels of 150 and 50 reads from desktop pixel
                // (553, 353).
                Graphics graphics = Graphics.FromImage(croppedImage);
                //获取位图句柄  
                IntPtr bitmapDc = graphics.GetHdc();
                //获取屏幕句柄  
                IntPtr desktopDc = NativeMethods.GetWindowDC(NativeMethods.GetDesktopWindow());
                //复制内容  
                NativeMethods.BitBlt(bitmapDc, 0, 0,
                    saveImgWidth, saveImgHeight, desktopDc, 
                    (int)(PointToScreen(origin).X + centerLeftWidth + 3), 
                    (int)(PointToScreen(origin).Y + topHeight + 3), 
                    (int)CopyPixelOperation.SourceCopy);
                // Releases the desktop DC obtained from GetWindowDC, paired with the same desktop
                // window handle.
                NativeMethods.ReleaseDC(NativeMethods.GetDesktopWindow(), desktopDc);
                // While its HDC is out, the Graphics keeps the bitmap locked. It has to be
                // released before ToBitmapSource reads croppedImage.
                graphics.ReleaseHdc(bitmapDc);
                graphics.Dispose();

                return ImageHelp.ToBitmapSource(croppedImage);
            }
            catch (Exception ex)
            {
                throw ex;
            }


        }

        /// <summary>
        /// 截取框获得鼠标左键按下事件（起始拖动）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e">鼠标事件参数</param>
        private void CenterGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Capturing the mouse keeps MouseMove and MouseLeftButtonUp coming to the frame while
            // the pointer runs outside it during a fast drag.
            FrameworkElement ef = sender as FrameworkElement;
            if (null != ef)
            {
                ef.CaptureMouse();
            }
            isDraging = true;
            // The drag start is taken relative to the root, the same reference
            // CenterGrid_MouseMove uses, so the deltas stay consistent.
            oldPoint = e.GetPosition(null);
        }

        /// <summary>
        /// 截取框获得鼠标左键弹起事件（结束拖动）
        /// </summary>
        private void CenterGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Ends the frame move and captures again at the frame's final position.
            isDraging = false;
            FrameworkElement ef = sender as FrameworkElement;
            ef.ReleaseMouseCapture();
            // 鼠标弹起后取图
            if (!isUsingGdi32dll)
                GetImg();
            else
                GetImgUseAPI(false);
        }

        /// <summary>
        /// 拖动移动截取框
        /// </summary>
        private void CenterGrid_MouseMove(object sender, MouseEventArgs e)
        {
            if (isDraging)
            {

                Point newPoint = e.GetPosition(null);

                // The new left offset is the old one plus the horizontal mouse delta; for example,
                // 150 with the pointer moving from x 300 to 310 gives 160.
                double centerLeft = newPoint.X - oldPoint.X + centerLeftWidth;

                double topOffset = newPoint.Y - oldPoint.Y + topHeight;

                //截取框向下移动，不能超过原图片的宽度，计算出原窗口的宽度
                if (centerLeft >= Width - RightGrid.Width.Value - CenterGrid.Width - 2)
                    centerLeft = Width - RightGrid.Width.Value - CenterGrid.Width - 2;

                //截取框向右移动，不能超过图片的高度
                if (topOffset >= Height - CenterGrid.Height - 2)
                    topOffset = Height - CenterGrid.Height - 2;

                // The clamps above keep the frame clear of RightGrid and the bottom edge; for
                // example, Width 800, RightGrid 150 and CenterGrid 123 cap the left offset at 525.
                // These two keep at least 1 unit at the left and top.
                if (centerLeft <= 1)
                    centerLeft = 1;

                if (topOffset <= 1)
                    topOffset = 1;

                //对中间和上面的赋值
                topHeight = topOffset;

                // centerLeftWidth and topHeight are the frame position that the capture methods
                // read, so they are updated together with the grid sizes.
                centerLeftWidth = centerLeft;

                LeftGrid.Width = new GridLength(centerLeft);

                TopGrid.Height = new GridLength(topOffset);

                // Resetting the reference point on each move makes the next delta count from this
                // move rather than from the drag start.
                oldPoint = e.GetPosition(null);

                // In continuous mode, imgShow is refreshed on every move with a live desktop copy.
                if (needContinuous)
                    GetImgUseAPI(false);




            }
        }

        /// <summary>
        /// 保存
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // Makes sure a crop exists, using the same steps as LoadGetImg, before writing it;
            // exceptions from any step are swallowed.
            try
            {

                //如果第一次没有截图成功，要执行截图事件
                if (croppedImage == null)
                {

                    //默认为假
                    isMoveDrag = false;
                    //设置截取框是否拖动为假
                    isDraging = false;

                    //线程休眠
                    System.Threading.Thread.Sleep(200);

                    //获取截取后的图片
                    if (!isUsingGdi32dll)
                    {
                        GetImg();
                    }
                    else
                        GetImgUseAPI(false);

                    //使图片获取焦点
                    imgShow.Focusable = true;
                    imgShow.Focus();

                }

                // The output folder Resources/Temp under the application base directory is created
                // on first use.
                string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Temp");
                if (!System.IO.Directory.Exists(path))
                    System.IO.Directory.CreateDirectory(path);
                // Every save gets a new GUID file name, so earlier files are never overwritten;
                // the full path stays in saveImgName, where callers can read it through
                // SaveImgName.
                saveImgName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources/Temp/" + Guid.NewGuid().ToString() + ".png");

                //保存成功
                if (croppedImage != null)
                    croppedImage.Save(saveImgName, System.Drawing.Imaging.ImageFormat.Png);
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// 使用系统API统一截取方式
        /// </summary>
        /// <param name="isSave">是否保存文件</param>
        private void GetImgUseAPI(bool isSave)
        {
            // Always reads the desktop directly, so it works without a rendered snapshot;
            // exceptions from SaveScreen reach the caller.
            showImage = null;
            showImage = SaveScreen();
            imgShow.Source = ShowImage;
            GC.Collect();
        }

        /// <summary>
        /// 统一截取方式
        /// </summary>
        private void GetImg()
        {
            // A failure while rendering the snapshot is swallowed and leaves imgShow unchanged.
            try
            {
                //第一次截图成功，截其他图时不会在进行整个画面的截取。
                if (screenSnapshot == null)
                {
                    // RectBg is rendered only while screenSnapshot is null; later crops reuse that
                    // first rendering, so changes to the background after it are not picked up.
                    BitmapSource bmp = DoRenderBitmap(RectBg);
                    //属性设置为私有，为后面的动态设置截取图片留伏笔！
                    screenSnapshot = ImageHelp.ToWinFormsBitmap(bmp);
                }

                showImage = null;
                // Crops at the frame's current position and size and stores the result in
                // croppedImage.
                showImage = SaveSelectImg();
                imgShow.Source = ShowImage;
            }
            catch (Exception)
            {

            }
            GC.Collect();
        }

        /// <summary>
        /// 拖放截取框边获得鼠事件标左键按下事件
        /// </summary>
        private void RectDragRC_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // An edge drag starts here; movePoint is taken relative to CenterGrid, so the offsets
            // measure the change in the frame's own size.
            FrameworkElement ef = sender as FrameworkElement;
            ef.ReleaseMouseCapture();
            isMoveDrag = true;
            movePoint = e.GetPosition(CenterGrid);
        }

        /// <summary>
        /// 拖放截取框边获得鼠标左键弹起事件
        /// </summary>
        private void RectDragRC_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement ef = sender as FrameworkElement;
            ef.ReleaseMouseCapture();
            // Ends the edge drag; this handler takes no new capture.
            isMoveDrag = false;
        }

        /// <summary>
        /// 拖动截取框边
        /// </summary>
        private void RectDragRC_MouseMove(object sender, MouseEventArgs e)
        {
            if (isMoveDrag)
            {


                try
                {
                    FrameworkElement ef = sender as FrameworkElement;

                    Point newPoint = e.GetPosition(CenterGrid);

                    double newOffsetX = newPoint.X - movePoint.X; //x轴移动偏移量
                    double newOffsetY = newPoint.Y - movePoint.Y; //y轴移动偏移量


                    // Handles named LC or RC resize by width, T or B by height, and any other
                    // handle by both.
                    int dragAxis = GetHowDragRect(ef.Name);

                    if (1 == dragAxis)
                    {
                        //处理拖放左边的框
                        DragImgRect(newOffsetX, 0);
                    }
                    else if (2 == dragAxis)
                        //处理拖放上面的框
                        DragImgRect(0, newOffsetY);
                    else
                        //处理拖放右下的矩形框
                        DragImgRect(newOffsetX, newOffsetY);

                    // movePoint is reset after each resize step, so the next offset counts from
                    // this step.
                    movePoint = e.GetPosition(CenterGrid);


                }
                catch (Exception)
                {

                }

            }
        }

        /// <summary>
        /// 拖放截框的边
        /// </summary>
        /// <param name="offsetX">X轴的移动距离</param>
        /// <param name="offsetY">Y轴的移动距离</param>
        private void DragImgRect(double offsetX, double offsetY)
        {
            //图片的宽度
            double newImgWidth = offsetX + CenterGrid.Width;
            //图片的高度
            double newImgHeight = offsetY + CenterGrid.Height;


            //不能小于最小的矩形宽
            if (newImgWidth <= minImgWidth - 30)
            {
                // Width is kept between minImgWidth - 30 and thisWidth - 20; for example, 93 to
                // 780 for a reference width of 123 in an 800-wide control.
                newImgWidth = minImgWidth - 30;

            }
            //图片的宽度要小于对话框的宽度
            else if (newImgWidth >= thisWidth - 20)
            {
                newImgWidth = thisWidth - 20;
            }

            //先控制高度处理
            if (newImgHeight <= minImgHeight - 30)
            {
                // Height likewise stays between minImgHeight - 30 and thisHeight - 20.
                newImgHeight = minImgHeight - 30;
            }
            else if (newImgHeight >= thisHeight - 20)
            {
                //（同上）图片的高度要小于对话框的高度
                newImgHeight = thisHeight - 20;
            }


            //判断拖动边的方向
            if (offsetX != 0 && offsetY != 0)
            {
                // For a diagonal drag, only the axis that moved further is kept; for example,
                // offsets (5, -2) keep only the width change.
                if (Math.Abs(offsetX) > Math.Abs(offsetY))
                    offsetY = 0;
                else
                    offsetX = 0;
            }

            //水平拖动时，调整高度
            if (offsetX != 0)
            {
                // Width leads and height follows the reference aspect ratio, truncated: width 200
                // with a 123 x 154 reference gives height int(250.4) = 250.
                CenterGrid.Width = newImgWidth;

                //按照原矩形的高宽比相同，取整更改高度
                double offsetHeight = (int)(newImgWidth * minImgHeight / minImgWidth);
                //处理高度，如果滑动的到边界后要停止
                if (offsetHeight >= thisHeight - topHeight)
                {
                    //已经到边界了
                    offsetHeight = thisHeight - topHeight;
                    // If the height would reach past the control's bottom, it is capped at
                    // thisHeight - topHeight and the width is recomputed from it; for example, 600
                    // - 50 = 550 high gives int(439.3) = 439 wide.
                    CenterGrid.Height = offsetHeight;

                    //宽度需要更新
                    CenterGrid.Width = (int)(offsetHeight * minImgWidth / minImgHeight);
                }
                else
                    CenterGrid.Height = offsetHeight;


            }

            //垂直拖动时，调整宽度
            if (offsetY != 0)
            {

                // Height leads and width follows the same ratio; for example, height 250 gives
                // width int(199.7) = 199.
                CenterGrid.Height = newImgHeight;

                //按照原矩形的高宽比相同，取整更改宽度
                double offsetWidth = (int)(newImgHeight * minImgWidth / minImgHeight);
                if (offsetWidth >= thisWidth - centerLeftWidth - 150)
                {
                    // Width is capped at thisWidth - centerLeftWidth - 150, for example 800 - 150
                    // - 150 = 500, and the height is recomputed as int(626.0) = 626.
                    offsetWidth = thisWidth - centerLeftWidth - 150;
                    CenterGrid.Width = offsetWidth;
                    CenterGrid.Height = (int)(offsetWidth * minImgHeight / minImgWidth);
                }
                else
                    CenterGrid.Width = offsetWidth;


            }

            //保存图片的高度和宽度
            SaveImgHeight = (int)CenterGrid.Height;
            // The frame size goes through the property setters, so the saved crop is 7 units
            // shorter and 5 narrower than the frame: a 199 x 250 frame crops 194 x 243.
            SaveImgWidth = (int)CenterGrid.Width;
        }

        /// <summary>
        /// 判断拖动后的控件名字
        /// </summary>
        /// <param name="name">控件Name</param>
        /// <returns>返回判断结果类型</returns>
        private int GetHowDragRect(string name)
        {
            // Maps a handle name to the drag mode read by RectDragRC_MouseMove: 1 for width, 2 for
            // height, 3 for both.
            if ("RectDragLC" == name || "RectDragRC" == name)
                return 1;
            else if ("RectDragT" == name || "RectDragB" == name)
                return 2;
            else
                return 3;

        }

        /// <summary>
        /// 鼠标左键弹起事件.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">鼠标事件参数</param>
        private void ScreenShot_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Releasing the button anywhere in the control ends both drags, blocks the UI thread
            // for 200 ms and captures again at the frame's current state.
            isMoveDrag = false;
            isDraging = false;

            //线程休眠
            System.Threading.Thread.Sleep(200);

            //获取截取后的图片
            if (!isUsingGdi32dll)
            {
                GetImg();
            }
            else
                GetImgUseAPI(false);

            //使图片获取焦点
            imgShow.Focusable = true;
            imgShow.Focus();

        }

        /// <summary>
        /// 鼠标移出窗口事件.
        /// </summary>
        /// <param name="sender">sender.</param>
        /// <param name="e">鼠标事件参数</param>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the control stops a frame move without a capture; an edge drag in progress
            // is finished with a capture, as if the button had been released.
            isDraging = false;
            if (isMoveDrag)
            {
                //线程休眠
                System.Threading.Thread.Sleep(200);

                //获取截取后的图片
                if (!isUsingGdi32dll)
                {
                    GetImg();
                }
                else
                    GetImgUseAPI(false);

                //使图片获取焦点
                imgShow.Focusable = true;
                imgShow.Focus();

                isMoveDrag = false;
            }
        }
    }
}
