/*
 * Runs as a small modal dialog: OnLoad reads the count of SubjectID from the Subject table into a
 * spinner limited to 1 to 1000, and Save writes it back, so SubjectID must be set before the form
 * is shown.
 */
using System;
using System.Data;
using System.Windows.Forms;
using McBank.Common;

namespace McBank.Lists
{
    /// <summary>
    /// Edits the question count of the subject SubjectID. Saving writes it, sets it on the current
    /// paper and closes with DialogResult.Yes.
    /// </summary>
    public class StdPaper : Form
    {
        public Guid SubjectID { get; set; }
        private readonly NumericUpDown noOfQuestions = new NumericUpDown { Minimum = 1, Maximum = 1000, Dock = DockStyle.Top };

        public StdPaper()
        {
            Text = "Số câu hỏi của môn thi";
            Height = 130;
            Button save = new Button { Text = "Lưu", Dock = DockStyle.Bottom };
            Button cancel = new Button { Text = "Hủy", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            save.Click += (s, e) => Save();
            Controls.AddRange(new Control[] { noOfQuestions, save, cancel });
            AcceptButton = save;
            CancelButton = cancel;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DataTable dt = DbConnect.Select("Select NoOfQuestions From Subject Where SubjectID=@0", SubjectID);
            // A stored count of 0, null or text that isn't a number shows as 1, the spinner's
            // minimum.
            if (dt.Rows.Count > 0) noOfQuestions.Value = Math.Max(1, StringFunctions.ParseInt(dt.Rows[0]["NoOfQuestions"], 0));
        }

        private void Save()
        {
            int count = (int)noOfQuestions.Value;
            DbConnect.ExecSql("Update Subject Set NoOfQuestions=@0 Where SubjectID=@1", count, SubjectID);
            // The current paper gets the new count at once, so code reading
            // CurPaperInfo.QuestCount needs no reload.
            PublicVars.CurPaperInfo.QuestCount = count;
            // Setting DialogResult closes the modal form; Cancel closes it with
            // DialogResult.Cancel and writes nothing.
            DialogResult = DialogResult.Yes;
        }
    }
}
