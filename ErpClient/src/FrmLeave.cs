/*
 * A plain centred window with only a title, holding no controls or logic.
 */
using System.Windows.Forms;

namespace ErpClient
{
    /// <summary>
    /// 离开窗口
    /// </summary>
    public class FrmLeave : Form
    {
        public FrmLeave()
        {
            Text = "Erp客户端离开";
            StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
