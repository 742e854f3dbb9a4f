// Stand-in for the PmtSoft.Windows.Forms library (message boxes and the forms' shared caption),
// which no package registry serves. Only the members the program calls; the boxes are WinForms' own.
using System.Windows.Forms;

namespace PmtSoft.Windows.Forms
{
    public enum MsgBoxButton { YesNo = MessageBoxButtons.YesNo }

    public enum MsgBoxIcon { Exclamation = MessageBoxIcon.Exclamation }

    public static class MsgBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text, FormBase.ProductInfo.Value);
        }

        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MsgBoxButton buttons, MsgBoxIcon icon)
        {
            return MessageBox.Show(text, caption, (MessageBoxButtons)buttons, (MessageBoxIcon)icon);
        }
    }

    public static class FormBase
    {
        /// <summary>The caption of the program's windows and messages; the program sets it at its start.</summary>
        public static readonly ProductInfo ProductInfo = new ProductInfo();
    }

    public class ProductInfo
    {
        public string Value = "";
    }
}
