using System;
using System.Drawing;
using System.Windows;
using System.Windows.Media.Imaging;
using Point = System.Drawing.Point;

namespace SimWanClient.mileFen.Dalrelio.Common
{
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows.Interop;

    /// <summary>
    /// Must stay static and non-generic because ToBitmapSource is an extension method.
    /// </summary>
    public static class PictureUtils
    {

        /// <summary>
        /// 获取Bitmap类型(用于截图)
        /// </summary>
        /// <returns></returns>
        public static System.Drawing.Bitmap GetScreenSnapshot()
        {
            // The virtual screen spans all monitors, and its X or Y is negative when a monitor
            // lies left of or above the primary one. Copying from those coordinates to 0,0 keeps
            // the whole desktop. The caller owns and disposes the bitmap.
            var screenRect = System.Windows.Forms.SystemInformation.VirtualScreen;
            var bmp = new System.Drawing.Bitmap(screenRect.Width, screenRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (System.Drawing.Graphics gfxScreenshot = System.Drawing.Graphics.FromImage(bmp))
            {
                gfxScreenshot.CopyFromScreen(screenRect.X, screenRect.Y, 0, 0, screenRect.Size, System.Drawing.CopyPixelOperation.SourceCopy);
            }
            return bmp;
        }

        public static System.Drawing.Bitmap GetScreenSnapshot(System.Drawing.Rectangle rc)
        {
            // rc is in screen coordinates. A zero width or height makes the Bitmap constructor
            // throw ArgumentException.
            var bmp = new System.Drawing.Bitmap(rc.Width, rc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            using (System.Drawing.Graphics gfxScreenshot = System.Drawing.Graphics.FromImage(bmp))
            {
                gfxScreenshot.CopyFromScreen(rc.X, rc.Y, 0, 0, rc.Size, System.Drawing.CopyPixelOperation.SourceCopy);
            }
            return bmp;
        }

        /// <summary>
        /// 截图
        /// </summary>
        /// <param name="SourcePoint"></param>
        /// <param name="DestinationPoint"></param>
        /// <param name="SelectionRectangle"></param>
        /// <param name="target">本地路径</param>
        /// <param name="ext"></param>
        public static string CaptureImage(Point SourcePoint, Point DestinationPoint, Rectangle SelectionRectangle, string target, string ext)
        {
            //capture image
            //捕获图像
            string fileName = string.Empty;
            //define a bmp image area
            //定义一个位图以复制屏幕区域
            using (var bitmap = new System.Drawing.Bitmap(SelectionRectangle.Width, SelectionRectangle.Height))
            {
                //create a graphic based at bmp image
                // 接收图像作为  Graphics 对象创建一个图形
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    //Copies a portion of the screen to a drawing surface of Graphics     
                    graphics.CopyFromScreen(SourcePoint, DestinationPoint, SelectionRectangle.Size);
                }
                //save the screen to the local disk
                //保存屏幕必须先指明文件名
                fileName = SaveImage(bitmap, target, ext);

                //release the resource
                bitmap.Dispose();
            }
            // Returns only the file name, not the folder. It is empty when target is empty.
            return fileName;
        }

        /// <summary>
        /// GetHbitmap allocates a GDI bitmap that .NET does not free. Without DeleteObject, every
        /// conversion leaks a GDI handle.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Converts a <see cref="System.Drawing.Bitmap"/> into a WPF <see cref="BitmapSource"/>.
        /// </summary>
        /// <remarks>Uses GDI to do the conversion. Hence the call to the marshalled DeleteObject.
        /// </remarks>
        /// <param name="bmp">The source bitmap.</param>
        /// <returns>A BitmapSource</returns>
        public static System.Windows.Media.Imaging.BitmapSource ToBitmapSource(this System.Drawing.Bitmap bmp)
        {
            IntPtr hBitmap = IntPtr.Zero;
            try
            {
                hBitmap = bmp.GetHbitmap();
                return Imaging.CreateBitmapSourceFromHBitmap(
                    hBitmap,
                    IntPtr.Zero,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
            }
            catch
            {
                // Any conversion failure yields null, so callers must check the result.
                return null;
            }
            finally
            {
                if (hBitmap != IntPtr.Zero)
                {
                    DeleteObject(hBitmap);
                }
            }
            
        }
        /// <summary>
        /// 存储图片
        /// </summary>
        /// <param name="bmp"></param>
        /// <param name="target">图片名</param>
        /// <param name="ext">格式</param>
        /// <returns></returns>
        public static string SaveImage(System.Drawing.Bitmap bmp, string target, string ext)
        {
            //格式
            string extension = "jpg";
            string picName = string.Empty;
            // With a null bitmap or an empty target nothing is saved or disposed, and an empty
            // name is returned.
            if (!string.IsNullOrEmpty(target) && bmp != null)
            {
                // target is a folder; the file name is generated below.
                if (!Directory.Exists(target))
                {
                    Directory.CreateDirectory(target);
                }
                if (string.IsNullOrEmpty(ext))
                {
                    ext = extension;
                }
                // The name is the current FILETIME count of 100 ns ticks, an 18-digit number. Two
                // saves within the same tick would produce the same name.
                picName = string.Format("{0}.{1}",DateTime.Now.ToFileTime().ToString(),ext);
                target = Path.Combine(target, picName);
                // The encoder follows ext: png is saved as PNG, anything else as JPEG.
                bmp.Save(target, ext == "png" ? System.Drawing.Imaging.ImageFormat.Png : System.Drawing.Imaging.ImageFormat.Jpeg);
                // The passed bitmap is disposed here, so the caller must not use it afterwards.
                bmp.Dispose();
            }
            return picName;
        } 
    }
}
