/*
 * Windows Forms helpers for image-based controls: a flat transparent button style, a control shape
 * cut from a bitmap's non-transparent pixels, and two close-button images read from the assembly's
 * resources.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Resources;
using System.Windows.Forms;

namespace ErpCommon
{
    public static class ApiFun
    {
        /// <summary>
        /// 图片按钮样式：平面、无边框、透明背景
        /// </summary>
        public static void SetBtnStyle(Button btn)
        {
            // Flat style is needed for the FlatAppearance settings to take effect; with
            // transparent hover and press colours the button's image is not tinted while the
            // pointer is over it or pressing it.
            btn.FlatStyle = FlatStyle.Flat;
            btn.FlatAppearance.BorderSize = 0;
            btn.FlatAppearance.MouseOverBackColor = Color.Transparent;
            btn.FlatAppearance.MouseDownBackColor = Color.Transparent;
            btn.BackColor = Color.Transparent;
            btn.Cursor = Cursors.Hand;
        }
    }

    public static class BitmapRegion
    {
        /// <summary>
        /// 按位图的不透明像素设置控件形状，位图作为控件背景
        /// </summary>
        public static void CreateControlRegion(Control control, Bitmap bitmap)
        {
            if (control == null || bitmap == null) return;
            control.Width = bitmap.Width;
            control.Height = bitmap.Height;
            GraphicsPath path = new GraphicsPath();
            // Each row is scanned into runs of pixels with non-zero alpha, and each run is added
            // as a rectangle one pixel high; a row with alpha 0,0,255,128,0 yields one rectangle
            // at x 2 with width 2.
            for (int y = 0; y < bitmap.Height; y++)
            {
                int x = 0;
                while (x < bitmap.Width)
                {
                    while (x < bitmap.Width && bitmap.GetPixel(x, y).A == 0) x++;
                    int start = x;
                    while (x < bitmap.Width && bitmap.GetPixel(x, y).A != 0) x++;
                    // This is skipped when the row ends in transparent pixels, so no zero-width
                    // rectangles are added.
                    if (x > start) path.AddRectangle(new Rectangle(start, y, x - start, 1));
                }
            }
            // Only pixels inside the region are drawn or receive mouse input, so fully transparent
            // areas are cut out of the control.
            control.Region = new Region(path);
            control.BackgroundImage = bitmap;
        }
    }

    public static class ErpCommonResource
    {
        private static readonly ResourceManager resourceMan = new ResourceManager("ErpCommon.ErpCommonResource", typeof(ErpCommonResource).Assembly);

        public static Bitmap win_close_normal
        {
            // Each access reads the image from the resource manager again.
            get { return (Bitmap)resourceMan.GetObject("win_close_normal"); }
        }

        public static Bitmap win_close_hover
        {
            get { return (Bitmap)resourceMan.GetObject("win_close_hover"); }
        }
    }
}
