/*
 * Overlays one image on another. The top image is drawn over the bottom one on a 32-bit ARGB
 * canvas the size of the top image, and icons are combined by going through bitmaps.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MinoTia.Utilities
{
    public class DrawUtil
    {
        [DllImport("user32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);

        /// <summary>
        /// Bottom is drawn first so that top covers it, and any part of bottom that reaches past
        /// top's size is cut off.
        /// </summary>
        public static Bitmap CombineBitmaps(Bitmap top, Bitmap bottom)
        {
            Bitmap result = new Bitmap(top.Width, top.Height, PixelFormat.Format32bppArgb);
            using (Graphics g = Graphics.FromImage(result))
            {
                g.DrawImage(bottom, 0, 0, bottom.Width, bottom.Height);
                g.DrawImage(top, 0, 0, top.Width, top.Height);
                return result;
            }
        }

        public static Icon CombineIcons(Icon top, Icon bottom)
        {
            Bitmap topBmp = top.ToBitmap();
            Bitmap bottomBmp = bottom.ToBitmap();
            Bitmap combined = CombineBitmaps(topBmp, bottomBmp);
            IntPtr hIcon = combined.GetHicon();
            // The clone does not depend on hIcon, so the handle from GetHicon can be released
            // right after on Windows NT platforms.
            Icon icon = (Icon)Icon.FromHandle(hIcon).Clone();
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                DestroyIcon(hIcon);
            return icon;
        }

    }
}
