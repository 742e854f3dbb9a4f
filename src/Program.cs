/*
 * Opens the database named by the Database app setting and sets the shared caption before building
 * MainForm, whose constructor queries subjects and reads that caption.
 */
using System;
using System.Windows.Forms;
using McBank.Common;
using PmtSoft.Windows.Forms;

namespace McBank
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            DbConnect.Open(Config.ReadStrSetting("Database"));
            FormBase.ProductInfo.Value = "Ngân hàng đề thi";
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }

        public static void StartWait()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void StopWait()
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
