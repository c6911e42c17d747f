using System;
using System.Windows.Media.Imaging;

using System.IO;

using System.Windows.Media;
using System.Windows.Interop;

namespace SimWanClient.mileFen.Dalrelio.Controls
{
    public class ImageHelp
    {

        /// <summary>
        /// 类型转换
        /// </summary>
        /// <param name="rect">System.Windows.Rect类型的对象</param>
        /// <returns>System.Drawing.Rectangle 类型的对象</returns>
        public static System.Drawing.Rectangle ToRectangle(System.Windows.Rect rect)
        {
            // The casts truncate toward zero: 152.9 becomes 152 and -0.5 becomes 0.
            return new System.Drawing.Rectangle((int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
        }

        /// <summary>
        /// 获得屏幕快照
        /// </summary>
        /// <returns>快照屏幕的System.Drawing.Bitmap</returns>
        public static System.Drawing.Bitmap GetScreenSnapshot()
        {
            try
            {
                // The virtual screen spans every monitor. Its X and Y are negative when a monitor
                // sits left of or above the primary, so the copy starts at that origin and lands
                // at 0,0.
                var bounds = System.Windows.Forms.SystemInformation.VirtualScreen;
                var screenSnapshot = new System.Drawing.Bitmap(
                    bounds.Width, bounds.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (var g = System.Drawing.Graphics.FromImage(screenSnapshot))
                {
                    g.CopyFromScreen(bounds.X, bounds.Y, 0, 0, bounds.Size, System.Drawing.CopyPixelOperation.SourceCopy);
                }
                return screenSnapshot;
            }
            catch (Exception)
            {
                // The caller receives null rather than an exception when the copy fails.
                return null;
            }
        }

        /// <summary>
        /// 类型转换System.Drawing.Bitmap To System.Windows.Media.Imaging.BitmapSource
        /// </summary>
        /// <param name="bmp">System.Drawing.Bitmap类型的对象</param>
        /// <returns>BitmapSource</returns>
        public static BitmapSource ToBitmapSource(System.Drawing.Bitmap bmp)
        {
            // PictureUtils converts it, frees the GDI bitmap and gives null on failure.
            return Common.PictureUtils.ToBitmapSource(bmp);
        }

        /// <summary>
        /// 类型转换System.Windows.Media.Imaging.BitmapSource to System.Drawing.Bitmap
        /// </summary>
        /// <param name="bitmapsource">BitmapSource类型的对象</param>
        /// <returns>System.Drawing.Bitmap类型的对象</returns>
        public static System.Drawing.Bitmap ToWinFormsBitmap(BitmapSource bitmapsource)
        {
            using (var stream = new MemoryStream())
            {
                // The BitmapSource is encoded as BMP into memory so that System.Drawing can decode
                // it as an ordinary bitmap.
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapsource));
                enc.Save(stream);

                using (var tempBitmap = new System.Drawing.Bitmap(stream))
                {
                    // According to MSDN, one "must keep the stream open for the lifetime of the Bitmap."
                    // So we return a copy of the new bitmap, allowing us to dispose both the bitmap and the stream.
                    return new System.Drawing.Bitmap(tempBitmap);
                }
            }
        }
    }
}
