using System.Drawing;
using System.Drawing.Imaging;

namespace MinoTia.Utilities
{
    public class DrawUtil
    {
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
            Bitmap c = CombineBitmaps(topBmp, bottomBmp);
            return Icon.FromHandle(c.GetHicon());  
        }

    }
}
