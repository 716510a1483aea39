/*
 * Each entry is a LogItem whose color is used when it is drawn. AddLog appends an entry, drops the
 * oldest entries beyond MaxLength and scrolls the newest into view. The measure and draw overrides
 * run only when DrawMode is set to an owner-draw mode.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace UpdateAuto
{
    /// <summary>
    /// 彩色日志列表：每行按其颜色绘制，超过MaxLength行时删除最早的行
    /// </summary>
    public class MyListBox : ListBox
    {
        public MyListBox(IContainer container)
        {
            container.Add(this);
        }

        public int MaxLength { get; set; } = 1000;

        public void AddLog(string text, Color color)
        {
            Items.Add(new LogItem { Text = text, Color = color });
            // A loop rather than one removal also trims the list if MaxLength was lowered after
            // the list filled.
            while (Items.Count > MaxLength)
            {
                Items.RemoveAt(0);
            }
            TopIndex = Items.Count - 1;
        }

        protected override void OnMeasureItem(MeasureItemEventArgs e)
        {
            // The four extra pixels give the 2-pixel margin at which the text is drawn.
            e.ItemHeight = Font.Height + 4;
            base.OnMeasureItem(e);
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            e.DrawBackground();
            if (e.Index >= 0 && e.Index < Items.Count)
            {
                LogItem item = (LogItem)Items[e.Index];
                TextRenderer.DrawText(e.Graphics, item.Text, Font, new Point(e.Bounds.X + 2, e.Bounds.Y + 2), item.Color);
            }
            base.OnDrawItem(e);
        }

        public class LogItem
        {
            public string Text { get; set; }
            public Color Color { get; set; }

            public override string ToString()
            {
                return Text;
            }
        }
    }
}
