using System;
using System.Collections.Generic;
using System.Globalization;
using System.Data;
using System.Windows.Forms;

namespace McBank.Common
{
    /// <summary>A child subject of a group; Start is its first question, counted from 1 across the group.</summary>
    public class SubSubject
    {
        public string Nbr;
        public int Start;
        public int QuestCount;
    }

    /// <summary>One row of a subject's score conversion: a percentage of correct answers and the mark it gives.</summary>
    public class QuiDiem
    {
        public decimal Diem { get; set; }
        public decimal Quidoi { get; set; }
    }

    public static class PublicFunc
    {
        /// <summary>The child subjects of the current group in order, or the current subject alone.</summary>
        public static List<SubSubject> ChildListSubject()
        {
            DataTable dt = DbConnect.Select("Select c.SubjectNbr, c.NoOfQuestions From Subject c Inner Join Subject g On c.GroupID=g.SubjectID"
                                            + " Where g.SubjectNbr=@0 Order By c.SubjectNbr", PublicVars.CurSubjectGroup.Nbr);
            if (dt.Rows.Count == 0)
                dt = DbConnect.Select("Select SubjectNbr, NoOfQuestions From Subject Where SubjectNbr=@0", PublicVars.CurPaperInfo.Nbr);
            List<SubSubject> subs = new List<SubSubject>();
            int start = 1;
            foreach (DataRow dr in dt.Rows)
            {
                int count = StringFunctions.ParseInt(dr["NoOfQuestions"], 0);
                subs.Add(new SubSubject { Nbr = StringFunctions.AsString(dr["SubjectNbr"]), Start = start, QuestCount = count });
                start += count;
            }
            return subs;
        }

        /// <summary>A date as dd/MM/yyyy, or "" when the value holds none.</summary>
        public static string DateToStr(object value)
        {
            DateTime date;
            return DateTime.TryParse(StringFunctions.AsString(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date.ToString("dd/MM/yyyy") : "";
        }
    }

    public static class Vars
    {
        /// <summary>Asks for a file to import; "" when cancelled.</summary>
        public static string OpenFile()
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Filter = "Excel, CSV|*.xls;*.xlsx;*.csv|*.*|*.*" })
            {
                return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : "";
            }
        }
    }
}
