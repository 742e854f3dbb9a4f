/*
 * Builds the main window in code: a subject list, a read-only grid of the current subject's exam
 * sheets, and menus whose items call DbTools or PrintPaper and then reload the grid. Picking a
 * subject rewrites PublicVars.CurPaperInfo and CurSubjectGroup, and every job reads the subject
 * from there, not from the list.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using McBank.Common;
using McBank.Marker;
using McBank.Print;
using PmtSoft.Windows.Forms;
using Wd = Microsoft.Office.Interop.Word;

namespace McBank
{
    /// <summary>The main window: picks the subject, shows its sheets and calls each job.</summary>
    public class MainForm : Form
    {
        private readonly ComboBox subjects = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private readonly DataGridView sheets = new DataGridView
        {
            Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect
        };
        /// <summary>
        /// Checked at start; its state when a marking item is clicked goes to DoMark and ReMark as
        /// their second argument.
        /// </summary>
        private readonly ToolStripMenuItem fitPP = new ToolStripMenuItem("Chấm theo mã đề của bài") { CheckOnClick = true, Checked = true };

        public MainForm()
        {
            Text = FormBase.ProductInfo.Value;
            Width = 900;
            Height = 600;
            MenuStrip menu = new MenuStrip();
            // The four file imports pass kinds 0 to 3 to DbTools.DoImport in menu order; sheets go
            // through ImportSheets.
            menu.Items.Add(SubMenu("Nhập từ file",
                Item("Danh sách mã đề", () => DbTools.DoImport(0)),
                Item("Công thức hoán vị", () => DbTools.DoImport(1)),
                Item("Đáp án đề chuẩn", () => DbTools.DoImport(2)),
                Item("Đáp án từng đề", () => DbTools.DoImport(3)),
                Item("Bài thi", ImportSheets)));
            menu.Items.Add(SubMenu("Lấy từ bảng xuất",
                Item("Mã đề", () => DbTools.SynSwapCode(false)),
                Item("Đáp án đề chuẩn", () => DbTools.SynStandard(false)),
                Item("Công thức hoán vị", () => DbTools.SynSwap(false))));
            menu.Items.Add(SubMenu("Chấm thi",
                Item("Chấm bài", () => Marked(DbTools.DoMark(PublicVars.CurPaperInfo.Nbr, fitPP.Checked))),
                Item("Chấm lại bài đã sửa", () => Marked(DbTools.ReMark(PublicVars.CurPaperInfo.Nbr, fitPP.Checked))),
                Item("Chấm bài đang chọn", MarkSelected),
                fitPP));
            // PrintPaper only fills a hidden document, so each item then makes its Word
            // application visible.
            menu.Items.Add(SubMenu("In",
                Item("Đề thi", () => PrintPaper(0).Application.Visible = true),
                Item("Đáp án", () => PrintPaper(1).Application.Visible = true),
                Item("Đề thi trên web", () => PrintPaper(2).Application.Visible = true),
                Item("Thuộc tính câu hỏi", () => PrintPaper(3).Application.Visible = true)));
            Controls.Add(sheets);
            Controls.Add(subjects);
            Controls.Add(menu);
            MainMenuStrip = menu;
            // Attached before the data source is set, so the binding, which selects the first
            // subject, already runs it; with no subjects CurPaperInfo keeps its empty default.
            subjects.SelectedIndexChanged += (s, e) => { PickSubject(subjects.Text); LoadSheets(); };
            subjects.DataSource = DbConnect.Select("Select SubjectNbr From Subject Order By SubjectNbr").AsEnumerable().Select(r => r[0].ToString()).ToList();
        }

        private static ToolStripMenuItem SubMenu(string text, params ToolStripItem[] items)
        {
            ToolStripMenuItem menu = new ToolStripMenuItem(text);
            menu.DropDownItems.AddRange(items);
            return menu;
        }

        /// <summary>A menu item that runs job, then reads the sheets again.</summary>
        private ToolStripMenuItem Item(string text, Action job)
        {
            // The reload runs after every job, whether it changed data or not; if the job throws,
            // the grid isn't reloaded.
            return new ToolStripMenuItem(text, null, (s, e) => { job(); LoadSheets(); });
        }

        private void LoadSheets()
        {
            // The grid follows whatever PickSubject last set in CurPaperInfo.Nbr.
            sheets.DataSource = DbConnect.Select("Select mautin,made,traloi,diem,ketqua,diemtotal From vBaithi Where mamon=@0 Order By mautin", PublicVars.CurPaperInfo.Nbr);
        }

        private static void Marked(int count)
        {
            // A negative count gives no message.
            if (count >= 0) MsgBox.Show("Đã chấm " + count + " bài thi.", FormBase.ProductInfo.Value);
        }

        private static void ImportSheets()
        {
            string path = Vars.OpenFile();
            // A cancelled dialog gives "" and nothing is imported; the count shown is what
            // ImportCommon returns.
            if (path != "") MsgBox.Show("Đã import thành công: " + DbTools.ImportCommon(path, "baithi", "mamon,mautin") + " dòng.", FormBase.ProductInfo.Value);
        }

        private void MarkSelected()
        {
            if (sheets.CurrentRow == null) return;
            // LoadOption runs for the current subject before DoMarkOne marks the row's made and
            // traloi cells, returning the mark and, through cnt, the count shown.
            DbTools.LoadOption(PublicVars.CurPaperInfo.Nbr);
            int cnt;
            decimal mark = DbTools.DoMarkOne(PublicVars.CurPaperInfo.Nbr, StringFunctions.AsString(sheets.CurrentRow.Cells["made"].Value),
                StringFunctions.AsString(sheets.CurrentRow.Cells["traloi"].Value), out cnt);
            MsgBox.Show("Điểm: " + mark + "\nSố câu đúng: " + cnt, FormBase.ProductInfo.Value);
        }

        /// <summary>Makes the subject nbr the current paper, and its group (or itself) the current group.</summary>
        public static void PickSubject(string nbr)
        {
            // One query gives the subject's ID, count, group number and how many subjects name it
            // as their group; an unknown nbr leaves no row, and Rows[0] then throws.
            DataRow r = DbConnect.Select("Select s.SubjectID, s.NoOfQuestions, g.SubjectNbr As GroupNbr,"
                + " (Select Count(*) From Subject c Where c.GroupID=s.SubjectID) As Children"
                + " From Subject s Left Join Subject g On s.GroupID=g.SubjectID Where s.SubjectNbr=@0", nbr).Rows[0];
            // New objects replace the old ones, so QuestNoPrefix returns to its default and
            // references taken earlier keep the previous subject.
            PublicVars.CurPaperInfo = new PaperInfo
            {
                Nbr = nbr,
                ID = (Guid)r["SubjectID"],
                QuestCount = StringFunctions.ParseInt(r["NoOfQuestions"], 0),
                IsGroup = StringFunctions.ParseInt(r["Children"], 0) > 0
            };
            // A subject A1 whose GroupID points at A gets group A; one with no GroupID, where the
            // join gives DBNull, is its own group.
            PublicVars.CurSubjectGroup = new PaperInfo { Nbr = r["GroupNbr"] == DBNull.Value ? nbr : StringFunctions.AsString(r["GroupNbr"]) };
        }

        /// <summary>
        /// Prints the current paper into a new Word document: kind 0 the paper, 1 the key, 2 the web form,
        /// 3 the question sheets, one a page. Each group's content comes before its first question.
        /// </summary>
        public static Wd.Document PrintPaper(int kind)
        {
            // Each call starts a new Word application and leaves its window hidden.
            Wd.Document doc = new Wd.Application().Documents.Add();
            DataTable paper = DbConnect.Select("Select * From " + PublicVars.EPrintPaperContent + " Where PaperID=@0 And ParentID Is Null Order By OrderNo",
                PublicVars.CurPaperInfo.ID);
            // Null, which no GroupNo string equals, so the first question always prints its group,
            // even an empty one read as "".
            string group = null;
            int questNo = 1;
            foreach (DataRow quest in paper.Rows)
            {
                // Kind 3 puts a page break before every question but the first.
                if (kind == 3 && questNo > 1) PrintCommon.NewPage(doc);
                if (StringFunctions.AsString(quest["GroupNo"]) != group)
                {
                    group = StringFunctions.AsString(quest["GroupNo"]);
                    PrintCommon.PrintGroup(doc, PublicVars.CurPaperInfo.ID, group);
                    // S_PrintWeb writes over the last paragraph, which holds the group's content.
                    if (kind == 2) PrintCommon.NewLine(doc);
                }
                int children = StringFunctions.ParseInt(quest["NoOfChildren"], 0);
                // A table takes the place of the paragraph that it is added at: the information gets its own.
                if (kind == 3) PrintCommon.NewLine(doc);
                if (kind == 2 && children > 0) PrintCommon.M_PrintForWeb(doc, quest, questNo);
                else if (kind == 2) PrintCommon.S_PrintWeb(doc, quest, questNo);
                else if (kind == 3 && children > 0) PrintCommon.M_PrintQuestionInfo(doc, (Guid)quest["QuestionID"]);
                else if (kind == 3) PrintCommon.S_PrintQuestionInfo(doc, (Guid)quest["QuestionID"]);
                else if (children > 0) PrintCommon.M_PrintExamQuest(doc, quest, questNo, kind == 1, kind == 1 ? 1 : 2);
                else PrintCommon.S_PrintExamQuest(doc, quest, questNo, kind == 1, kind == 1 ? 1 : 2);
                // A question with children takes one number for each: at questNo 1 with 3 children
                // the next starts at 4; one without children takes 1.
                questNo += Math.Max(children, 1);
            }
            return doc;
        }
    }
}
