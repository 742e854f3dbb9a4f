using System;
using System.Data;
using System.Windows.Forms;
using McBank.Common;

namespace McBank
{
    /// <summary>The main window: picks the subject, shows its sheets and calls each job.</summary>
    public class MainForm : Form
    {
        /// <summary>Makes the subject nbr the current paper, and its group (or itself) the current group.</summary>
        public static void PickSubject(string nbr)
        {
            DataRow r = DbConnect.Select("Select s.SubjectID, s.NoOfQuestions, g.SubjectNbr As GroupNbr,"
                + " (Select Count(*) From Subject c Where c.GroupID=s.SubjectID) As Children"
                + " From Subject s Left Join Subject g On s.GroupID=g.SubjectID Where s.SubjectNbr=@0", nbr).Rows[0];
            PublicVars.CurPaperInfo = new PaperInfo
            {
                Nbr = nbr,
                ID = (Guid)r["SubjectID"],
                QuestCount = StringFunctions.ParseInt(r["NoOfQuestions"], 0),
                IsGroup = StringFunctions.ParseInt(r["Children"], 0) > 0
            };
            PublicVars.CurSubjectGroup = new PaperInfo { Nbr = r["GroupNbr"] == DBNull.Value ? nbr : StringFunctions.AsString(r["GroupNbr"]) };
        }
    }
}
