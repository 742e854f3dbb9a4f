/*
 * Scores answer strings against answer keys and imports the keys, code lists and permutation
 * tables the scores rest on, all through static members that share state. LoadOption copies a
 * Subject row into the static fields (optional ranges, MarkOpt, Minus, rounding, point bounds,
 * quidiem), which marking and import read, so it must have run first. Marking runs DoMark(mamon,
 * fitPP), then LoadDapan (one key per made code), then Mark (picks a key per row), then the
 * string-level DoMark, and writes diem, diemtotal and ketqua to baithi through an
 * SQLiteDataAdapter. Imports run DoImport, ExternalData.ReadData, a Kt validator, then delete and
 * batch-insert; the Syn methods copy from ____Export tables instead.
 */
using AQFramework.Data;
using AQFramework.DataModel;
using McBank.Common;
using McBank.Lists;
using PmtSoft.Windows.Forms;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using ZedGraph;
using PubFuncs = McBank.Common.PublicFunc;

namespace McBank.Marker
{
    public class DbTools
    {
        /// <summary>
        /// From1 and From2 are the 1-based first questions of the two optional sections and No1 and
        /// No2 their lengths, all set by LoadOption; when both lengths are 0 there are no optional
        /// sections and CheckOption returns 0 at once.
        /// </summary>
        public static int From1 = 0;
        public static int From2 = 0;
        public static int No1 = 0;
        public static int No2 = 0;
        /// <summary>
        /// Picks how the string-level DoMark combines the two optional sections once CheckOption
        /// reports an answer; cases 1 to 4 and the default are traced at its switch.
        /// </summary>
        public static int MarkOpt = 0;
        /// <summary>
        /// When true, one key built from the dapan rows with blank made is used for every code, and
        /// no hoanvi permutation is applied.
        /// </summary>
        public static bool SkipSwapCheck = false;
        /// <summary>
        /// Reads true whenever FullVersion is anything other than McTestLite, so a stored false
        /// takes effect only in that version; false makes LoadDapan read a separate key per made
        /// code instead of permuting the shared one.
        /// </summary>
        public static bool MarkWithStd
        {
            get
            {
                return markWithStd || CommForVersion.FullVersion != AppVersion.McTestLite;
            }
            set {
                markWithStd = value;
            }
        }
        /// <summary>
        /// Starts true, so until LoadOption sets it the permuted shared key is the default.
        /// </summary>
        private static bool markWithStd = true;
        /// <summary>
        /// Percentage taken off the whole score after the optional sections are added, and only
        /// when CheckOption is non-zero: a score of 8 with Minus 10 becomes 8 - 0.8 = 7.2.
        /// </summary>
        public static decimal Minus = 0;
        /// <summary>
        /// Bounds a rounded score is clamped to; they apply only in point mode, when quidiem is
        /// empty.
        /// </summary>
        public static decimal MinPoint = 0, MaxPoint = 10;
        /// <summary>
        /// Divisor of the rounding step: scores are rounded to the nearest 1/RoundMode, so 2 gives
        /// halves and 4 quarters.
        /// </summary>
        public static int RoundMode = 2;
        /// <summary>
        /// Number of troncl columns KtHoanvi requires and that KtHoanvi1de checks as a permutation
        /// of the first that many letters.
        /// </summary>
        public static int nNoOfAnswers = 4;
        /// <summary>
        /// Conversion table read from the Subject row's JSON. When it has entries, each question
        /// weighs 1, the string-level DoMark skips rounding and clamping, and the private DoMark
        /// turns the count into a percentage and looks up the Quidoi of the highest Diem at or
        /// below it.
        /// </summary>
        static List<QuiDiem> quidiem = new List<QuiDiem>();
        /// <summary>
        /// Checked at the start of each import; when true the Import methods return 0 and DoImport
        /// returns false after the file is read.
        /// </summary>
        private static bool cancel = false;

        /// <summary>
        /// Row filters for DataTable.Select. Each column is converted to a string first, so a code
        /// or number read from a spreadsheet as a numeric type still compares equal to the quoted
        /// text. In ktCauhoi, {3} names the column (cauhoi or cautron), {1} is the question number
        /// and {2} the made code.
        /// </summary>
        public const string ktMamon = "Convert(mamon,'System.String')='{0}'";
        public const string ktDapan = "Convert(mamon,'System.String')='{0}' and Convert(cauhoi,'System.String')='{1}'";
        public const string ktMade = "Convert(mamon,'System.String')='{0}' and Convert(made,'System.String')='{1}'";
        public const string ktCauhoi = "Convert(mamon,'System.String')='{0}' and Convert({3},'System.String')='{1}' and Convert(made,'System.String')='{2}'";

        /// <summary>
        /// Copies one Subject row into the static fields. If no row matches, every field keeps its
        /// previous value.
        /// </summary>
        public static void LoadOption(string mamon = "")
        {
            // An empty argument falls back to the current paper's number.
            mamon = string.IsNullOrEmpty(mamon) ? PublicVars.CurPaperInfo.Nbr : mamon;
            DataTable dt = DbConnect.Select("Select * From Subject Where SubjectNbr=@0", mamon);
            if (dt.Rows.Count > 0)
            {
                // The question count is written into the shared current-paper info, whichever
                // subject was asked for; the private DoMark then checks the optional ranges and
                // the answer length against it.
                PublicVars.CurPaperInfo.QuestCount = StringFunctions.ParseInt(dt.Rows[0]["NoOfQuestions"], 0);
                From1 = StringFunctions.ParseInt(dt.Rows[0]["From1"], 0);
                From2 = StringFunctions.ParseInt(dt.Rows[0]["From2"], 0);
                No1 = StringFunctions.ParseInt(dt.Rows[0]["NoQuest1"], 0);
                No2 = StringFunctions.ParseInt(dt.Rows[0]["NoQuest2"], 0);
                MarkOpt = StringFunctions.ParseInt(dt.Rows[0]["MarkOpt"], 0);
                Minus = StringFunctions.ParseDec(dt.Rows[0]["Minus"]);

                // The comparison with true turns a null column into false.
                MarkWithStd = dt.Rows[0].Field<bool?>("AnswerOption") == true;
                SkipSwapCheck = dt.Rows[0].Field<bool?>("SkipSwap") == true;
                RoundMode = StringFunctions.ParseInt(dt.Rows[0]["RoundMode"], 0);
                nNoOfAnswers = StringFunctions.ParseInt(dt.Rows[0]["NoOfAnswers"], 0);
                MaxPoint = StringFunctions.ParseDec(dt.Rows[0]["MaxPoint"]);
                MinPoint = StringFunctions.ParseDec(dt.Rows[0]["MinPoint"]);
                // A non-empty quidiem table switches marking to a count of correct answers
                // followed by a lookup in the conversion table. When the column is empty, the
                // subject is marked by points.
                if (!string.IsNullOrEmpty(dt.Rows[0]["quidiem"].ToString()))
                {
                    quidiem = Coding.JSONDeserialize<List<QuiDiem>>(dt.Rows[0]["quidiem"].ToString());
                }
                else quidiem = new List<QuiDiem>();
                // A zero or negative RoundMode would divide by zero in the rounding step of the
                // string-level DoMark, so it becomes 2 here.
                if (RoundMode <= 0) RoundMode = 2;
                // When the paper differs from its subject group, the group's row overrides
                // AnswerOption, SkipSwap, RoundMode and NoOfAnswers, while the question count,
                // ranges, MarkOpt, Minus, point bounds and quidiem stay those of the paper.
                if (PublicVars.CurPaperInfo.Nbr != PublicVars.CurSubjectGroup.Nbr)
                {
                    dt = DbConnect.Select("Select * From Subject Where SubjectNbr=@0", PublicVars.CurSubjectGroup.Nbr);
                    MarkWithStd = dt.Rows[0].Field<bool?>("AnswerOption") == true;
                    SkipSwapCheck = dt.Rows[0].Field<bool?>("SkipSwap") == true;
                    RoundMode = StringFunctions.ParseInt(dt.Rows[0]["RoundMode"], 0);
                    nNoOfAnswers = StringFunctions.ParseInt(dt.Rows[0]["NoOfAnswers"], 0);
                }
            }
        }

        /// <summary>
        /// Replaces the subject group's dethi codes with those in ____ExportDethi. With auto set,
        /// existing codes are left alone and false is returned; otherwise the user gets a Yes/No
        /// box and only Yes goes on. Returns true once the copy has run, even if it copied nothing.
        /// </summary>
        public static bool SynSwapCode(bool auto)
        {
            DataTable dt = DbConnect.Select("Select made From dethi Where mamon=@0 Limit 1", PublicVars.CurSubjectGroup.Nbr);
            if (dt.Rows.Count > 0 && !auto)
            {
                if (MsgBox.Show("Môn thi đã có mã đề, thay thế?", FormBase.ProductInfo.Value, MsgBoxButton.YesNo, MsgBoxIcon.Exclamation) != DialogResult.Yes) return false;
            }
            if (dt.Rows.Count > 0 && auto) return false;
            DbConnect.ExecSql("Delete From dethi Where mamon=@0", PublicVars.CurSubjectGroup.Nbr);
            DbConnect.ExecSql("Insert Into dethi(mamon,made) Select mamon,made From ____ExportDethi Where mamon=@0", PublicVars.CurSubjectGroup.Nbr);
            return true;
        }

        /// <summary>
        /// Same flow as SynSwapCode for the shared key of the current paper: only dapan rows with
        /// blank or null made are replaced, and the copies are stored with made set to ''.
        /// </summary>
        public static void SynStandard(bool auto)
        {
            DataTable dt = DbConnect.Select("Select cauhoi From dapan Where mamon=@0 And (made='' Or made is null) Limit 1", PublicVars.CurPaperInfo.Nbr);
            if (dt.Rows.Count > 0 && !auto)
            {
                if (MsgBox.Show("Môn thi đã có đáp án chuẩn, thay thế?", FormBase.ProductInfo.Value, MsgBoxButton.YesNo, MsgBoxIcon.Exclamation) != DialogResult.Yes) return;
            }
            if (dt.Rows.Count > 0 && auto) return;
            DbConnect.ExecSql("Delete From dapan Where mamon=@0 And (made is null Or made='')", PublicVars.CurPaperInfo.Nbr);
            DbConnect.ExecSql("Insert Into dapan(mamon,made,cauhoi,dapan) Select mamon,'' as made,cauhoi,dapan From ____ExportDapan Where mamon=@0", PublicVars.CurPaperInfo.Nbr);
        }

        /// <summary>
        /// Same flow for the current paper's hoanvi rows, written through SaveHoanvi; the result is
        /// true only when ____ExportHoanvi had at least one row for the paper.
        /// </summary>
        public static bool SynSwap(bool auto)
        {
            DataTable dt = DbConnect.Select("Select cauhoi From hoanvi Where mamon=@0 Limit 1", PublicVars.CurPaperInfo.Nbr);
            if (dt.Rows.Count > 0 && !auto)
            {
                if (MsgBox.Show("Môn thi đã có công thức trộn đề, thay thế?", FormBase.ProductInfo.Value, MsgBoxButton.YesNo, MsgBoxIcon.Exclamation) != DialogResult.Yes) return false;
            }
            if (dt.Rows.Count > 0 && auto) return false;
            DbConnect.ExecSql("Delete From hoanvi Where mamon=@0", PublicVars.CurPaperInfo.Nbr);
            dt = DbConnect.Select("Select mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4,troncl5 From ____ExportHoanvi Where mamon=@0", PublicVars.CurPaperInfo.Nbr);
            SaveHoanvi(dt.AsEnumerable().ToArray());
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Result codes: 0 means there are no optional sections or both are blank, 2 means only
        /// section 2 was answered, 1 means only section 1, and 3 means both. From1 and From2 are
        /// 1-based. For example, From1=31 and No1=5 reads characters 31 to 35. A range past the end
        /// of the answer string counts as unanswered.
        /// </summary>
        public static int CheckOption(object traloi)
        {
            // With no optional sections nothing is split out, and a null or blank answer string
            // counts as nothing answered.
            if (No1 == 0 && No2 == 0) return 0;
            if (traloi == null) return 0;
            if (StringFunctions.AsString(traloi).Trim() == "") return 0;

            string sub1 = "";
            // Substring also throws when From1 is 0, since the start becomes -1; the catch leaves
            // sub1 empty, which the checks below read as unanswered.
            try { sub1 = StringFunctions.AsString(traloi).Substring(From1 - 1, No1); }
            catch { }
            string sub2 = "";
            try { sub2 = StringFunctions.AsString(traloi).Substring(From2 - 1, No2); }
            catch { }
            // A dash marks an unanswered question, so a section of only dashes is blank: with
            // From1=1, No1=3, From2=4, No2=3, the string "---BC-" gives sub1 "---" and sub2 "BC-",
            // and the result is 2.
            if (sub1.Replace("-", "") == "" && sub2.Replace("-", "") == "") return 0;
            if (sub1.Replace("-", "") == "") return 2;
            if (sub2.Replace("-", "") == "") return 1;
            return 3;
        }

        /// <summary>
        /// Builds one key as three parallel arrays under "dapan" (first upper-cased character of
        /// each answer), "diem" and "diemtru", one entry per row in query order. The query depends
        /// on the static options, so LoadOption must have run.
        /// </summary>
        public static Hashtable LoadDapan(string mamon, string made)
        {
            string sql = "";
            // With SkipSwapCheck it reads the rows with blank made, one key shared by every code;
            // otherwise, with MarkWithStd false, it reads the rows stored under this made, as
            // ImportDapanAll writes them.
            if (SkipSwapCheck || !MarkWithStd)
            {
                sql = "Select cauhoi,dapan,diem,diemtru From dapan Where mamon=@0";
                sql += SkipSwapCheck ? " And (made='' Or made is null)" : " And made=@1";
                sql += " Order by cauhoi";
            }
            else
            {
                // The shared key (blank made) is re-ordered and re-lettered through hoanvi for
                // this made: each row's cauhoi is replaced by its cautron, and its answer becomes
                // the letter of the troncl column that holds it. Example: dapan 'A' with
                // troncl1='C' and troncl2='A' gives 'B'; no matching column gives 'Z'.
                sql += "Select hv.cautron as cauhoi, da.diem, da.diemtru, ";
                sql += "case da.dapan when hv.troncl1 then 'A' when hv.troncl2 then 'B' when hv.troncl3 then 'C' ";
                sql += "when hv.troncl4 then 'D' when hv.troncl5 then 'E' else 'Z' end as dapan ";
                sql += "From dapan as da inner join hoanvi as hv on da.mamon=hv.mamon And da.cauhoi=hv.cauhoi ";
                sql += "Where da.mamon=@0 And hv.made=@1 And (da.made='' Or da.made is null) ";
                sql += "Order by hv.cautron";
            }

            Hashtable ht = new Hashtable();
            List<char> dapan = new List<char>();
            List<decimal> diem = new List<decimal>(), diemtru = new List<decimal>();
            // The query runs once per child subject with the child's number as @0, so the mamon
            // argument is not used and the arrays hold all children back to back in list order;
            // the string-level DoMark finds a child's part at offset Start - 1.
            List<SubSubject> subs = PubFuncs.ChildListSubject();
            foreach (SubSubject sub in subs)
            {
                DataTable dt = DbConnect.Select(sql, sub.Nbr, made);
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // FirstOrDefault yields '\0' for an empty answer.
                    dapan.Add(StringFunctions.UpperCase(StringFunctions.AsString(dt.Rows[i]["dapan"])).FirstOrDefault());
                    // With a quidiem table every question weighs 1, so the score becomes the
                    // number of correct answers.
                    diem.Add(quidiem.Count == 0 ? StringFunctions.ParseDec(dt.Rows[i]["diem"]) : 1);
                    diemtru.Add(StringFunctions.ParseDec(dt.Rows[i]["diemtru"]));
                }
            }

            ht.Add("dapan", dapan.ToArray());
            ht.Add("diem", diem.ToArray());
            ht.Add("diemtru", diemtru.ToArray());

            return ht;
        }

        /// <summary>
        /// Maps each distinct made code of the subject group, read from dethi, to its key from
        /// LoadDapan(mamon, made); with SkipSwapCheck there is a single entry under "".
        /// </summary>
        private static Hashtable LoadDapan(string mamon)
        {
            Hashtable ht = new Hashtable();
            if (SkipSwapCheck)
            {
                ht.Add("", LoadDapan(mamon, ""));
            }
            else
            {
                DataTable dt = DbConnect.Select("Select distinct made From dethi Where mamon=@0", PublicVars.CurSubjectGroup.Nbr);
                foreach (DataRow dr in dt.Rows)
                {
                    ht.Add(StringFunctions.AsString(dr["made"]), LoadDapan(mamon, StringFunctions.AsString(dr["made"])));
                }
            }
            return ht;
        }

        /// <summary>
        /// Adapter for DataRow fields: a dapan object that is not a Hashtable arrives as null.
        /// </summary>
        private static decimal DoMark(object mamon, object dapan, object traloi, out int cnt)
        {
            return DoMark(StringFunctions.AsString(mamon), dapan as Hashtable, StringFunctions.AsString(traloi), out cnt);
        }

        /// <summary>
        /// Scores one answer string against one key. cnt counts the questions taken as right; right
        /// and wrong answers go into optional1, optional2 or the compulsory score by their position
        /// in the subject's own answers, and the optional totals are then combined by MarkOpt.
        /// </summary>
        private static decimal DoMark(string mamon, Hashtable dapan, string traloi, out int cnt)
        {
            char[] das = dapan["dapan"] as char[];
            decimal[] diems = dapan["diem"] as decimal[];
            decimal[] diemtrus = dapan["diemtru"] as decimal[];
            cnt = 0;
            // An empty key scores 0 with cnt 0.
            if (das != null && das.Length == 0) return 0;
            // answered uses CheckOption's codes and decides below whether the optional totals are
            // used at all.
            int answered = CheckOption(traloi);

            decimal score = 0, optional1 = 0, optional2 = 0;

            List<SubSubject> subs = PubFuncs.ChildListSubject();
            // With more than one child subject the key arrays hold every child in turn, so this
            // child's questions begin at its Start - 1; with one child they begin at 0. The answer
            // string itself is indexed from 0.
            int st = subs.Count > 1 ? subs.FirstOrDefault(r => r.Nbr == mamon).Start - 1 : 0;

            // Stops at the shorter of the key from the offset on and the answer string: with
            // offset 0, 40 keys and a 35-character string, 35 questions are marked and the rest
            // score nothing.
            for (int i = 0; i < Math.Min(das.Length - st, traloi.Length); i++)
            {
                int n = i + st;
                // A negative diem makes the question count as right for every answer, blank
                // included, worth its absolute value: diem -0.5 adds 0.5 whatever was marked.
                if (das[n] == traloi[i] || diems[n] < 0)
                {
                    decimal mark = Math.Abs(diems[n]);
                    // The index range [From-1, From+No-1) within the subject's own answers matches
                    // CheckOption's substring. A question in neither optional range belongs to the
                    // compulsory part.
                    if (i >= From1 - 1 && i < From1 + No1 - 1) { optional1 += mark; }
                    else if (i >= From2 - 1 && i < From2 + No2 - 1) { optional2 += mark; }
                    else score += mark;
                    // cnt includes right answers in the optional sections, even when MarkOpt later
                    // drops that section.
                    cnt++;
                }
                else if (traloi[i] != '-')
                {
                    // A wrong answer costs diemtru only if it is not '-', so a blank question
                    // never loses points.
                    if (i >= From1 - 1 && i < From1 + No1 - 1) optional1 -= diemtrus[n];
                    else if (i >= From2 - 1 && i < From2 + No2 - 1) optional2 -= diemtrus[n];
                    else score -= diemtrus[n];
                }
            }
            // With answered 0 the optional totals are dropped and Minus is skipped; with no
            // sections at all the ranges are empty, so every question already went into score.
            if (answered != 0)
            {
                // Example with optional1 = 1.5, optional2 = 2 and both sections answered (3): case
                // 1 adds 2, case 2 adds nothing, case 3 adds 1.5, case 4 adds 2, and the default
                // sets the whole score to 0. With only one section answered, every case adds the
                // larger total.
                switch (MarkOpt)
                {
                    case 1:
                        score += optional1 > optional2 ? optional1 : optional2;
                        break;
                    case 2:
                        if (answered != 3) score += optional1 > optional2 ? optional1 : optional2;
                        break;
                    case 3:
                        if (answered == 3) score += optional1;
                        else score += optional1 > optional2 ? optional1 : optional2;
                        break;
                    case 4:
                        if (answered == 3) score += optional2;
                        else score += optional1 > optional2 ? optional1 : optional2;
                        break;
                    default:
                        if (answered == 3) score = 0; else score += optional1 > optional2 ? optional1 : optional2;
                        break;
                }
                score =  score - ((score * Minus) / 100);
            }
            if (quidiem.Count == 0) {
                // Rounds to the nearest 1/RoundMode with halves away from zero: 7.3 with RoundMode
                // 2 is 14.6, rounded to 15, giving 7.5; 7.2 gives 14.4, then 14, then 7.0. The
                // result is then clamped to MinPoint..MaxPoint. In quidiem mode the raw count is
                // returned for the conversion in the private DoMark.
                score = Math.Round(score * RoundMode, MidpointRounding.AwayFromZero) / RoundMode;

                if (score < MinPoint) score = MinPoint;
                if (score > MaxPoint) score = MaxPoint;
            }
            return score;
        }

        /// <summary>
        /// Scores one row and returns the best score found. With fitPP and swaps not skipped only
        /// the key of the row's own made is tried; otherwise the keys are tried in Hashtable order.
        /// A made with no key gives a null lookup, so the row scores 0 and ketqua is left as it
        /// was.
        /// </summary>
        private static decimal Mark(Hashtable dapan, DataRow bt, bool fitPP)
        {
            object objDapan = null;
            decimal maxvalue = 0;
            int i = 0;
            // The keys are copied out so the loop can index them; an empty table makes obj[0]
            // throw, the catch leaves objDapan null, and the loop ends returning 0.
            object[] obj = new object[dapan.Count];
            dapan.Values.CopyTo(obj, 0);
            do
            {
                try
                {
                    if (fitPP && !SkipSwapCheck) objDapan = dapan[StringFunctions.AsString(bt["made"])];
                    else objDapan = obj[i];
                }
                catch { }
                if (objDapan != null)
                {
                    int cnt;
                    decimal value = DoMark(bt["mamon"], objDapan, bt["traloi"], out cnt);
                    // Without fitPP the loop goes on, and ketqua keeps the count of the first key
                    // that gave the highest score.
                    if (i == 0 || value > maxvalue) bt["ketqua"] = cnt;
                    // maxvalue starts at 0, so when every key gives a negative score the result is
                    // 0.
                    maxvalue = Math.Max(maxvalue, value);
                    // SkipSwapCheck leaves a single key under "", so one pass is enough.
                    if (fitPP || SkipSwapCheck) break;
                }
            } while (!fitPP && ++i < dapan.Count);
            return maxvalue;
        }

        /// <summary>
        /// Marks the rows of bailam, whose TableName carries the mamon that LoadDapan needs.
        /// Without remark every row is marked; with remark only rows where xoa=1 or traloi differs
        /// from traloi0.
        /// </summary>
        private static void DoMark(ref DataTable bailam, bool remark, bool fitPP)
        {
            var dapan = LoadDapan(bailam.TableName);
            decimal markValue;
            if (!remark)
            {
                foreach (DataRow bt in bailam.Rows)
                {
                    markValue = Mark(dapan, bt, fitPP);
                    try
                    {
                        // diem is written only when the value differs; a DBNull or unconvertible
                        // diem makes Convert throw, and the catch writes the new value.
                        if (Convert.ToDecimal(bt["diem"]) != markValue) bt["diem"] = markValue;
                    }
                    catch { bt["diem"] = markValue; }
                }
            }
            else
            {
                var bts = bailam.Select("xoa=1 Or traloi0<>traloi");
                foreach (DataRow bt in bts)
                {
                    markValue = Mark(dapan, bt, fitPP);
                    try
                    {
                        if (Convert.ToDecimal(bt["diem"]) != markValue) bt["diem"] = markValue;
                    }
                    catch { bt["diem"] = markValue; }
                }
            }
        }

        /// <summary>
        /// Marks one answer string outside the table flow. It does not call LoadOption, so the
        /// static options must already belong to mamon. The key is the one for made, or the shared
        /// "" key with SkipSwapCheck; no key gives 0 with cnt 0.
        /// </summary>
        public static decimal DoMarkOne(string mamon, string made, string traloi, out int cnt)
        {
            var dapan = LoadDapan(mamon);
            object objDapan = null;
            decimal markValue = 0; cnt = 0;
            try
            {
                objDapan = dapan[SkipSwapCheck ? "" : made];
            }
            catch { }
            if (objDapan == null) return 0;
            markValue = DoMark(mamon, objDapan, traloi, out cnt);
            return markValue;
        }

        /// <summary>
        /// Same pass as DoMark, limited to rows where xoa=1 or traloi differs from traloi0.
        /// </summary>
        public static int ReMark(string mamon, bool fitPP)
        {
            return DoMark(mamon, true, fitPP);
        }

        /// <summary>
        /// Marks every row of the subject. Returns the number of distinct mautin values among
        /// changed rows, -1 when a check fails, and 0 when the question-count dialog is not
        /// confirmed.
        /// </summary>
        public static int DoMark(string mamon, bool fitPP)
        {
            return DoMark(mamon, false, fitPP);
        }

        /// <summary>
        /// Runs the whole pass: LoadOption, checks on the optional ranges, the question count and
        /// the answer length, marking, the quidiem conversion, then one adapter update of baithi.
        /// </summary>
        private static int DoMark(string mamon, bool remark, bool fitPP)
        {
            LoadOption(mamon);
            if (No1 != 0 || No2 != 0)
            {
                // Each optional range has to end within the question count: From1=38 and No1=5 end
                // at question 42, which fails for 40 questions.
                if (From1 + No1 - 1 > PublicVars.CurPaperInfo.QuestCount)
                {
                    Program.StopWait();
                    MsgBox.Show("Nhiệm ý 1 không đúng, vào 'Môn thi/Xem-Sửa môn thi' để sửa lại!"); return -1;
                }
                if (From2 + No2 - 1 > PublicVars.CurPaperInfo.QuestCount)
                {
                    Program.StopWait();
                    MsgBox.Show("Nhiệm ý 2 không đúng, vào 'Môn thi/Xem-Sửa môn thi' để sửa lại!"); return -1;
                }
            }
            // A count of 0 opens the StdPaper dialog for this paper; any result other than Yes
            // ends the pass with 0.
            if (PublicVars.CurPaperInfo.QuestCount == 0)
            {
                Program.StopWait();
                MsgBox.Show("Nhập số câu hỏi cho môn thi!");
                if (new StdPaper { SubjectID = PublicVars.CurPaperInfo.ID }.ShowDialog() != DialogResult.Yes) return 0;
                Program.StartWait();
            }

            string rstr = Config.RandString(); int t = 0;
            // Without registration (IsValid and UseSD both false) the query below gets a limit of
            // 20 rows, taken in mautin order.
            if (!McBank.Scanner.PubVars.IsValid && !McBank.Scanner.PubVars.UseSD)
            {
                Program.StopWait();
                MsgBox.Show("Phần mềm chưa đăng ký, chỉ chấm được 20 bài thi.", FormBase.ProductInfo.Value);
                Program.StartWait();
            }
            // Rows with a negative xoa are left out; a null xoa counts as 0.
            DataTable bailams = DbConnect.Select("Select mamon,mautin,made,traloi,diem,xoa,traloi0,diemtotal,ketqua From vBaithi Where mamon=@0"
                                                         + " And ifnull(xoa,0)>=0 Order by mautin" + (!McBank.Scanner.PubVars.IsValid && !McBank.Scanner.PubVars.UseSD ? " limit 20 " : ""), mamon);
            int sheetLength = 0; //chiều dài tối đa bài làm
            // The sheet length is taken from the first row with a non-empty traloi only.
            foreach (DataRow dr in bailams.Rows)
            {
                if (!string.IsNullOrEmpty(StringFunctions.AsString(dr["traloi"])) && StringFunctions.AsString(dr["traloi"]).Length > 0)
                {
                    sheetLength = StringFunctions.AsString(dr["traloi"]).Length;
                    break;
                }
            }
            if (bailams.Rows.Count > 0)
            {
                // If that answer string is shorter than the question count the pass stops with -1;
                // with no rows at all the check is skipped.
                if (sheetLength < PublicVars.CurPaperInfo.QuestCount)
                {
                    Program.StopWait();
                    MsgBox.Show("Số câu bài làm thấp hơn số câu trong định nghĩa môn thi.\nVào 'Môn thi/Xem-Sửa môn thi' để sửa lại!"); return -1;
                }
            }
            // The table name carries mamon into the marking step and into the adapter's table
            // mapping.
            bailams.TableName = mamon;

            DoMark(ref bailams, remark, fitPP);
            try
            {
                // t counts distinct mautin among the rows GetChanges returns at this point, before
                // the loop below writes diemtotal. With no changes GetChanges returns null, the
                // call chain throws and t stays 0.
                t = bailams.GetChanges().AsEnumerable().Select(x => x["mautin"].ToString()).Distinct().Count();
            }
            catch { }
            SQLiteDataAdapter da = new SQLiteDataAdapter();
            // The mapping's DataSetTable is bailams.TableName, the name Update(bailams) looks the
            // mapping up by.
            da.TableMappings.Add("baithi", bailams.TableName);
            // ptdiem turns a count into a percentage: 40 questions give 2.5 per question, so 30
            // correct is 75.
            decimal ptdiem = 100m / PublicVars.CurPaperInfo.QuestCount;
            foreach (DataRow dr in bailams.AsEnumerable())
            {
                // In point mode diemtotal simply mirrors diem.
                dr["diemtotal"] = dr["diem"];
                if (quidiem.Count > 0)
                {
                    // Takes the entry with the largest Diem not above the percentage: with entries
                    // at 50 and 70, a percentage of 75 converts to the 70 entry's Quidoi, and a
                    // percentage below every Diem gives 0. diemtotal then keeps the percentage
                    // rounded to 1/RoundMode.
                    var d = quidiem.Where(x => x.Diem <= StringFunctions.ParseDec(dr["diemtotal"]) * ptdiem).OrderByDescending(x => x.Diem).FirstOrDefault();
                    dr["diem"] = d == null ? 0 : d.Quidoi;
                    dr["diemtotal"] = (Math.Round(StringFunctions.ParseDec(dr["diemtotal"]) * ptdiem * RoundMode) / RoundMode);
                } 
            }
            // Maps the columns the update reads; @mamon is a fixed value, and the other parameters
            // take each row's current values through their source columns.
            da.TableMappings[0].ColumnMappings.AddRange(new System.Data.Common.DataColumnMapping[] {
                new System.Data.Common.DataColumnMapping("mamon","mamon"),
                new System.Data.Common.DataColumnMapping("mautin","mautin"),
                new System.Data.Common.DataColumnMapping("diem","diem"),
                new System.Data.Common.DataColumnMapping("ketqua","ketqua"),
                new System.Data.Common.DataColumnMapping("diemtotal","diemtotal")
            });
            da.UpdateCommand = new SQLiteCommand("Update baithi set diem=@diem,diemtotal=@diemtotal,ketqua=@ketqua Where mamon=@mamon And mautin=@mautin"
                                                , DbConnect.Connection);
            da.UpdateCommand.Parameters.AddRange(new SQLiteParameter[] {
                new SQLiteParameter("@diem",System.Data.DbType.Double,8,"diem"),
                    new SQLiteParameter("@diemtotal",System.Data.DbType.Double,8,"diemtotal"),
                    new SQLiteParameter("@mamon",mamon),
                    new SQLiteParameter("@ketqua",System.Data.DbType.String,8,"ketqua"),
                new SQLiteParameter("@mautin",System.Data.DbType.Int32,4,"mautin")
            });
            SQLiteConnection con = DbConnect.Connection;
            if (con.State != ConnectionState.Open) con.Open();
            // Only an UpdateCommand is set, so the adapter updates modified rows while this
            // transaction is open and commits once at the end.
            using (SQLiteTransaction tran = con.BeginTransaction())
            {
                da.Update(bailams);
                tran.Commit();
            }
            
            Program.StopWait();
            return t;
        }

        /// <summary>
        /// Gives "" whenever AsString yields null or empty, otherwise that string.
        /// </summary>
        private static string AnsConvert(object a)
        {
            if (string.IsNullOrEmpty(StringFunctions.AsString(a))) return ""; return StringFunctions.AsString(a);
        }

        /// <summary>
        /// Joins troncl1 to troncl5 as quoted, comma-separated values, such as 'C','A','B','D','';
        /// a column the row lacks adds 'Z', and the leading comma is cut at the end.
        /// </summary>
        private static string GetAnswers(DataRow dr)
        {
            string answer = "";
            for (int i = 1; i <= 5; i++)
            {
                try
                {
                    answer += ",'" + AnsConvert(dr["troncl" + StringFunctions.AsString(i)]) + "'";
                }
                catch { answer += ",'Z'"; }
            }
            return answer.Substring(1);
        }

        /// <summary>
        /// Shows a message naming the missing column and returns false, so callers stop at the
        /// first gap.
        /// </summary>
        private static bool KtColumn(DataTable src, string col)
        {
            if (src.Columns.IndexOf(col) < 0)
            {
                MsgBox.Show("Không tìm thấy cột " + col + ".", FormBase.ProductInfo.Value);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks one made code of child mh: each number 1..QuestCount needs a row with that cauhoi
        /// and a row with that cautron, and on the cautron row troncl1..socl must be a permutation
        /// of the first socl letters of abcde, in either case.
        /// </summary>
        private static bool KtHoanvi1de(DataTable scr, SubSubject mh, string made, int socl)
        {
            const string anscol = "abcde";
            DataRow[] drs;
            string[] anschars = new string[socl];
            for (int i = 1; i <= mh.QuestCount; i++)
            {
                drs = scr.Select(string.Format(ktCauhoi, mh.Nbr, i, made, "cauhoi"));
                if (drs.Length == 0) { MsgBox.Show("Đề " + made + ". Không tìm thấy câu hỏi " + StringFunctions.AsString(i), FormBase.ProductInfo.Value); return false; }
                drs = scr.Select(string.Format(ktCauhoi, mh.Nbr, i, made, "cautron"));
                if (drs.Length == 0) { MsgBox.Show("Đề " + made + ". Không tìm thấy câu trộn " + StringFunctions.AsString(i), FormBase.ProductInfo.Value); return false; }
                for (int j = 1; j <= socl; j++)
                {
                    // IndexOf of an empty string is 0, so the Length check is what rejects a blank
                    // cell, as well as longer values such as "ab".
                    if (anscol.IndexOf(StringFunctions.LowerCase(StringFunctions.AsString(drs[0]["troncl" + StringFunctions.AsString(j)]))) < 0
                        || StringFunctions.AsString(drs[0]["troncl" + StringFunctions.AsString(j)]).Length != 1)
                    {
                        MsgBox.Show("Đề " + made + ". Hoán vị câu trộn " + StringFunctions.AsString(i) + " không đúng.", FormBase.ProductInfo.Value); return false;
                    }
                    anschars[j - 1] = StringFunctions.LowerCase(StringFunctions.AsString(drs[0]["troncl" + StringFunctions.AsString(j)]));
                }
                // After sorting the letters must read a, b, c... in order: 'c','a','d','b' sorts
                // to a,b,c,d and passes for socl 4, while 'a','a','c','d' fails at the second
                // place, where 'b' is missing.
                Array.Sort(anschars);
                for (int j = 0; j < socl; j++)
                {
                    if (anscol[j] != anschars[j][0])
                    {
                        MsgBox.Show("Đề " + made + ". Hoán vị câu trộn " + StringFunctions.AsString(i) + " thiếu lựa chọn " + StringFunctions.UpperCase(StringFunctions.AsString(anscol[j])) + ".", FormBase.ProductInfo.Value); return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates a hoanvi import: the key columns and troncl1..nNoOfAnswers must exist, dethi
        /// must list at least one code, and for each child and each code the table must hold
        /// exactly QuestCount rows before KtHoanvi1de checks them.
        /// </summary>
        private static bool KtHoanvi(DataTable scr)
        {
            if (!KtColumn(scr, "mamon")) return false;
            if (!KtColumn(scr, "made")) return false;
            if (!KtColumn(scr, "cauhoi")) return false;
            if (!KtColumn(scr, "cautron")) return false;
            for (int i = 1; i <= nNoOfAnswers; i++)
            {
                if (!KtColumn(scr, "troncl" + StringFunctions.AsString(i))) return false;
            }
            // The option columns past the subject's answer count are added empty so that
            // SaveHoanvi can read all five.
            for (int i = nNoOfAnswers + 1; i <= 5; i++)
            {
                if (!scr.Columns.Contains("troncl" + StringFunctions.AsString(i))) scr.Columns.Add("troncl" + StringFunctions.AsString(i));
            }
            // Codes come from dethi for the subject group, so an empty dethi stops any hoanvi
            // import.
            DataTable maden = DbConnect.Select("Select * From Dethi Where mamon=@0", PublicVars.CurSubjectGroup.Nbr); DataRow[] drs;
            if (maden.Rows.Count == 0) { MsgBox.Show("Chưa nhập mã đề.", FormBase.ProductInfo.Value); return false; }
            foreach (SubSubject mh in PubFuncs.ChildListSubject())
            {
                foreach (DataRow dr in maden.Rows)
                {
                    drs = scr.Select(string.Format(ktMade, mh.Nbr, dr["made"]));
                    if (drs.Length != mh.QuestCount)
                    {
                        MsgBox.Show("Mã đề " + StringFunctions.AsString(dr["made"]) + " không đúng số câu hỏi.\nSố câu trong đề thi (nhập): " + StringFunctions.AsString(PublicVars.CurPaperInfo.QuestCount) + "\nSố câu trong import: " + StringFunctions.AsString(drs.Length), FormBase.ProductInfo.Value);
                        return false;
                    }
                    if (!KtHoanvi1de(scr, mh, StringFunctions.AsString(dr["made"]), nNoOfAnswers)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Inserts the rows with one command in one transaction; it deletes nothing, so callers
        /// clear the target rows first. Blank troncl values go in as "".
        /// </summary>
        private static void SaveHoanvi(DataRow[] drs)
        {
            SQLiteConnection con = DbConnect.Connection;
            if (con.State != ConnectionState.Open) con.Open();
            using (SQLiteTransaction tran = con.BeginTransaction())
            {
                using (SQLiteCommand cmd = con.CreateCommand())
                {
                    foreach (DataRow dr in drs)
                    {
                        DbConnect.BatchSave(cmd, "Insert into hoanvi(mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4,troncl5) Values(@0,@1,@2,@3,@4,@5,@6,@7,@8)"
                                                , StringFunctions.AsString(dr["mamon"]), dr["made"], dr["cauhoi"], dr["cautron"], AnsConvert(dr["troncl1"]), AnsConvert(dr["troncl2"])
                                                , AnsConvert(dr["troncl3"]), AnsConvert(dr["troncl4"]), AnsConvert(dr["troncl5"]));
                    }
                }
                tran.Commit();
            }
        }

        /// <summary>
        /// Imports the permutation table. After validation, each child with rows in src has its
        /// hoanvi rows deleted and replaced; a child with no rows keeps what it has. Returns the
        /// rows inserted.
        /// </summary>
        public static int ImportHoanvi(DataTable src)
        {
            if (src == null && !cancel) { MsgBox.Show("Chọn trang import không đúng!\nImport được 0 dòng."); return 0; };
            if (cancel) return 0;
            if (!KtHoanvi(src)) return 0;
            int t = 0;
            foreach (SubSubject mh in PubFuncs.ChildListSubject())
            {
                DataRow[] drs = src.Select(string.Format(ktMamon, mh.Nbr));
                if (drs.Length == 0) continue;

                DbConnect.ExecSql("Delete From hoanvi where mamon=@0", mh.Nbr);
                SaveHoanvi(drs);
                t = t + drs.Length;
            }
            return t;
        }

        /// <summary>
        /// A dethi import needs only the mamon and made columns.
        /// </summary>
        private static bool KtDethi(DataTable scr)
        {
            if (!KtColumn(scr, "mamon")) return false;
            if (!KtColumn(scr, "made")) return false;
            return true;
        }

        /// <summary>
        /// Replaces the subject group's dethi codes with the rows whose mamon equals the group
        /// number. The delete runs before any insert, even when no row matches; a row whose insert
        /// throws is skipped and not counted.
        /// </summary>
        public static int ImportDethi(DataTable src)
        {
            if (src == null && !cancel)
            { MsgBox.Show("Chọn trang import không đúng!\nImport được 0 dòng."); return 0; }
            if (cancel) return 0;
            if (!KtDethi(src)) return 0;
            DbConnect.ExecSql("Delete From dethi where mamon=@0", PublicVars.CurSubjectGroup.Nbr);
            DataRow[] drs = src.Select(string.Format(ktMamon, PublicVars.CurSubjectGroup.Nbr));
            int t = 0;
            foreach (DataRow dr in drs)
            {
                try
                {
                    DbConnect.ExecSql("Insert into dethi (mamon,made) values (@0,@1)", StringFunctions.AsString(dr["mamon"]), StringFunctions.AsString(dr["made"]));
                    t++;
                }
                catch { }
            }
            return t;
        }

        /// <summary>
        /// Validates a shared-key import per child: the row count must equal QuestCount, and each
        /// cauhoi 1..n needs a row whose dapan is one letter A–E, in either case. If any row has a
        /// diem, every question's diem must convert to a number, so a blank one then fails.
        /// </summary>
        private static bool KtDapan(DataTable scr)
        {
            if (!KtColumn(scr, "mamon")) { return false; }
            if (!KtColumn(scr, "cauhoi")) return false;
            if (!KtColumn(scr, "dapan")) return false;

            DataRow[] drs;
            foreach (SubSubject mh in PubFuncs.ChildListSubject())
            {
                drs = scr.Select(string.Format(ktMamon, mh.Nbr));
                int socau = drs.Length;
                if (socau != mh.QuestCount)
                {
                    MsgBox.Show("Không đúng số câu hỏi.\nSố câu trong đề thi (nhập):" + StringFunctions.AsString(mh.QuestCount)
                                + "\nSố câu trong import:" + StringFunctions.AsString(socau), FormBase.ProductInfo.Value); return false;
                }
                string anscol = "abcde";
                bool haveDiem;
                haveDiem = scr.Columns.IndexOf("diem") >= 0 && scr.AsEnumerable().FirstOrDefault(r => !StringFunctions.IsEmptyString(StringFunctions.AsString(r["diem"]))) != null;
                double plDiem = 0;
                for (int i = 1; i <= socau; i++)
                {
                    drs = scr.Select(string.Format(ktDapan, mh.Nbr, i));
                    if (drs.Length == 0) { MsgBox.Show("Không tìm thấy câu hỏi " + StringFunctions.AsString(i), FormBase.ProductInfo.Value); return false; }
                    if (anscol.IndexOf(StringFunctions.LowerCase(StringFunctions.AsString(drs[0]["dapan"]))) < 0
                        || StringFunctions.AsString(drs[0]["dapan"]).Length != 1)
                    {
                        MsgBox.Show("Đáp án câu hỏi " + StringFunctions.AsString(i) + " không đúng (nhập ABCDE).", FormBase.ProductInfo.Value);
                        return false;
                    }
                    if (haveDiem)
                    {
                        try { plDiem = Convert.ToDouble(drs[0]["diem"]); }
                        catch { MsgBox.Show("Điểm cho câu hỏi " + StringFunctions.AsString(i) + " không đúng.", FormBase.ProductInfo.Value); return false; }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces each child's shared key (dapan rows with blank made) with the file's rows,
        /// stored with made ''. diem and diemtru come from their columns when present; a missing
        /// column or unparsable text gives 0. t counts every row sent.
        /// </summary>
        public static int ImportDapan(DataTable src)
        {
            if (src == null && !cancel)
            { MsgBox.Show("Chọn trang import không đúng!\nImport được 0 dòng."); return 0; }
            if (cancel) return 0;
            if (!KtDapan(src)) return 0;
            decimal c, d; c = 0; d = 0; int t = 0;

            bool colDiem = src.Columns.Contains("diem");
            bool colDiemtru = src.Columns.Contains("diemtru");
            foreach (SubSubject mh in PubFuncs.ChildListSubject())
            {
                DataRow[] drs = src.Select("Convert(mamon,'System.String')='" + mh.Nbr + "'");
                if (drs.Length == 0) continue;

                // Rows stored under a made code are left alone here; only the shared key is
                // cleared.
                DbConnect.ExecSql("Delete From dapan Where mamon=@0 And (made is null Or made='')", mh.Nbr);
                SQLiteConnection con = DbConnect.Connection;
                if (con.State != ConnectionState.Open) con.Open();
                using (SQLiteTransaction tran = con.BeginTransaction())
                {
                    using (SQLiteCommand cmd = con.CreateCommand())
                    {
                        foreach (DataRow dr in drs)
                        {
                            d = 0; c = 0;
                            if (colDiem) decimal.TryParse(StringFunctions.AsString(dr["diem"]), out c);
                            if (colDiemtru) decimal.TryParse(StringFunctions.AsString(dr["diemtru"]), out d);
                            DbConnect.BatchSave(cmd, "Insert Into dapan(mamon,made,cauhoi,dapan,diem,diemtru) Values(@0,'',@1,@2,@3,@4)"
                                                , mh.Nbr, dr["cauhoi"], dr["dapan"], c, d);
                            t = t + 1;
                        }
                    }
                    tran.Commit();
                }
            }
            return t;
        }

        /// <summary>
        /// Checks one code: each cautron 1..socau needs a row for this mamon and made whose dapan
        /// is a single letter A–E, and a non-null diem or diemtru must convert to a number; the
        /// converted value serves only as that test.
        /// </summary>
        private static bool KtDapan1de(DataTable scr, string mamon, string made, int socau)
        {
            bool colDiem = scr.Columns.IndexOf("diem") >= 0;
            bool colDiemtru = scr.Columns.IndexOf("diemtru") >= 0;
            DataRow[] drs; double plDiem;
            for (int i = 1; i <= socau; i++)
            {
                drs = scr.AsEnumerable().Where(r => StringFunctions.AsString(r["mamon"]) == mamon
                                                && StringFunctions.AsString(r["made"]) == made
                                                && StringFunctions.AsString(r["cautron"]) == StringFunctions.AsString(i)).ToArray();
                if (drs.Length == 0) { MsgBox.Show("Đề " + made + ". Không tìm thấy câu trộn " + i.ToString(), FormBase.ProductInfo.Value); return false; }
                if ("abcde".IndexOf(StringFunctions.LowerCase(StringFunctions.AsString(drs[0]["dapan"]))) < 0 || StringFunctions.AsString(drs[0]["dapan"]).Length != 1)
                {
                    MsgBox.Show("Đề " + made + ". Đáp án câu trộn " + StringFunctions.AsString(i) + " không đúng.", FormBase.ProductInfo.Value); return false;
                }
                if (colDiem)
                {
                    try { if (!(drs[0]["diem"] == DBNull.Value)) plDiem = Convert.ToDouble(drs[0]["diem"]); }
                    catch { MsgBox.Show("Đề " + made + ". Điểm ở câu hỏi " + StringFunctions.AsString(i) + " không đúng.", FormBase.ProductInfo.Value); return false; }
                }
                if (colDiemtru)
                {
                    try { if (!(drs[0]["diemtru"] == DBNull.Value)) plDiem = Convert.ToDouble(drs[0]["diemtru"]); }
                    catch { MsgBox.Show("Đề " + made + ". Điểm trừ ở câu hỏi " + StringFunctions.AsString(i) + " không đúng.", FormBase.ProductInfo.Value); return false; }
                }
            }
            return true;
        }

        /// <summary>
        /// Validates a per-code key import. Empty diem and diemtru columns are added when missing
        /// so ImportDapanAll can read them; then each child and each dethi code must have exactly
        /// QuestCount rows and pass KtDapan1de.
        /// </summary>
        private static bool KtDapanAll(DataTable scr)
        {
            if (!KtColumn(scr, "mamon")) return false;
            if (!KtColumn(scr, "made")) return false;
            if (!KtColumn(scr, "cautron")) return false;
            if (!KtColumn(scr, "dapan")) return false;
            if (!scr.Columns.Contains("diem")) scr.Columns.Add("diem");
            if (!scr.Columns.Contains("diemtru")) scr.Columns.Add("diemtru");

            DataTable maden = DbConnect.Select("Select * From Dethi Where mamon=@0", PublicVars.CurSubjectGroup.Nbr);
            if (maden.Rows.Count == 0) { MsgBox.Show("Chưa nhập mã đề.", FormBase.ProductInfo.Value); return false; }

            DataRow[] drs;
            var subs = PubFuncs.ChildListSubject();
            foreach (SubSubject mh in subs)
            {
                foreach (DataRow dr in maden.Rows)
                {
                    drs = scr.Select(string.Format(ktMade, mh.Nbr, dr["made"]));
                    if (drs.Length != mh.QuestCount)
                    {
                        MsgBox.Show("Mã đề " + StringFunctions.AsString(dr["made"]) + " không đúng số câu hỏi.\nSố câu trong đề thi (nhập): " + mh.QuestCount + "\nSố câu trong import: " + StringFunctions.AsString(drs.Length), FormBase.ProductInfo.Value);
                        return false;
                    }
                    if (!KtDapan1de(scr, mh.Nbr, StringFunctions.AsString(dr["made"]), mh.QuestCount)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces the per-code keys (rows with a non-blank made) of each child that has rows.
        /// cautron is stored as cauhoi, so each code's key is kept in that code's own question
        /// order, which LoadDapan reads directly when MarkWithStd is false. t adds up what
        /// BatchSave returns.
        /// </summary>
        public static int ImportDapanAll(DataTable src)
        {
            if (!KtDapanAll(src)) return 0;
            decimal c, d; c = 0; d = 0;

            var subs = PubFuncs.ChildListSubject();
            int t = 0;
            foreach (SubSubject mh in subs)
            {
                DataRow[] drs = src.AsEnumerable().Where(r => StringFunctions.AsString(r["mamon"]) == mh.Nbr).ToArray();
                if (drs.Length == 0) continue;

                DbConnect.ExecSql("Delete From dapan Where mamon=@0 And made is not null And made<>''", mh.Nbr);
                SQLiteConnection con = DbConnect.Connection;
                if (con.State != ConnectionState.Open) con.Open();
                using (SQLiteTransaction tran = con.BeginTransaction())
                {
                    using (SQLiteCommand cmm = con.CreateCommand())
                    {
                        foreach (DataRow dr in drs)
                        {
                            c = 0; d = 0;
                            if (dr.Table.Columns.Contains("diem")) decimal.TryParse(StringFunctions.AsString(dr["diem"]), out c);
                            if (dr.Table.Columns.Contains("diemtru")) decimal.TryParse(StringFunctions.AsString(dr["diemtru"]), out d);
                            t = t + DbConnect.BatchSave(cmm, "Insert Into dapan(mamon,made,cauhoi,dapan,diem,diemtru) Values(@0,@1,@2,@3,@4,@5)"
                                                       , mh.Nbr, dr["made"], dr["cautron"], dr["dapan"], c, d);
                        }
                    }
                    tran.Commit();
                }
            }
            return t;
        }

        private static string[] texts = new string[] {"Import Danh Sách Đề Thi", "Import Công Thức Hoán Vị", "Import Danh Đáp Án Đề Chuẩn",
                                                     "Import Đáp Án (Từng Đề Riêng)"};

        /// <summary>
        /// Runs one import chosen by type: 0 dethi, 1 hoanvi, 2 shared key, any other value
        /// per-code keys. LoadOption runs first so the validators see current counts. Returns false
        /// when no file is chosen, cancel is set or no row matches; an exception from the import is
        /// rethrown after the wait indicator stops.
        /// </summary>
        public static bool DoImport(int type)
        {
            LoadOption("");
            string sheetNote = "\n(Nếu file Excel thì nằm trong Sheet tên Data)";
            switch (type)
            {
                case 0: MsgBox.Show("Chọn file có cấu trúc: 'mamon,made'." + sheetNote, FormBase.ProductInfo.Value); break;
                case 1: MsgBox.Show("Chọn file có cấu trúc: 'mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4,troncl5'." + sheetNote, FormBase.ProductInfo.Value); break;
                case 2: MsgBox.Show("Chọn file có cấu trúc: 'mamon,cauhoi,dapan,diem'." + sheetNote, FormBase.ProductInfo.Value); break;
                default: MsgBox.Show("Chọn file có cấu trúc: 'mamon,made,cautron,dapan,diem'." + sheetNote, FormBase.ProductInfo.Value); break;
            }

            string path = Vars.OpenFile();
            if (path != "")
            {
                DataTable src = ExternalData.ReadData(path, "data", "YES");
                DataTable tb;
                IEnumerable<DataRow> drr;
                // For a group paper, except with code lists, rows of any child subject are kept;
                // otherwise only rows whose mamon equals the current paper's number.
                if (type != 0 && PublicVars.CurPaperInfo.IsGroup)
                {
                    drr = src.AsEnumerable().Where(r => PubFuncs.ChildListSubject().FirstOrDefault(m => m.Nbr == StringFunctions.AsString(r["mamon"])) != null);
                }
                else
                {
                    drr = src.AsEnumerable().Where(r => StringFunctions.AsString(r["mamon"]) == PublicVars.CurPaperInfo.Nbr);
                }
                if (cancel) { Program.StopWait(); return false; }
                if (drr.Count() == 0)
                {
                    Program.StopWait();
                    MsgBox.Show("Chọn trang import không đúng!\nImport được 0 dòng.");
                    return false;
                }
                // CopyToDataTable keeps the source schema, so a made column read as a number stays
                // numeric until it is replaced below.
                tb = drr.CopyToDataTable();
                // A numeric made column is renamed __made and replaced by a string column holding
                // ParseInt's text, so a code read as 101 becomes "101" and the string filters and
                // inserts match stored codes. ToList forces the lazy Select to run, which is what
                // writes the values.
                if (tb.Columns.Contains("made") && tb.Columns["made"].DataType != typeof(string))
                {
                    tb.Columns["made"].ColumnName = "__made";
                    tb.Columns.Add("made");
                    tb.AsEnumerable().Select(r => r["made"] = StringFunctions.ParseInt(r["__made"], 0).ToString()).ToList();
                }
                int result = 0;
                try
                {
                    switch (type)
                    {
                        case 0: result = ImportDethi(tb); break;
                        case 1: result = ImportHoanvi(tb); break;
                        case 2: result = ImportDapan(tb); break;
                        default: result = ImportDapanAll(tb); break;
                    }
                }
                catch (Exception ex) { Program.StopWait(); throw ex; }
                Program.StopWait();
                MsgBox.Show("Đã import thành công: " + StringFunctions.AsString(result) + " dòng.", FormBase.ProductInfo.Value); Program.StopWait();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the file as DoImport does and writes its rows into table, over the rows with the same
        /// keylist columns (comma-separated). Only the columns the table has are taken; a number from the
        /// spreadsheet goes in as its text, so codes compare equal to the stored ones. Returns the rows written.
        /// </summary>
        public static int ImportCommon(string path, string table, string keylist)
        {
            DataTable src = ExternalData.ReadData(path, "data", "YES");
            if (src == null) return 0;
            // Every key must be a column of the file, since dr[k] throws otherwise.
            string[] keys = keylist.Split(',');
            // Limit 0 returns no rows but still gives the table's columns; only those the file
            // also has are inserted.
            List<string> cols = DbConnect.Select("Select * From " + table + " Limit 0").Columns.Cast<DataColumn>()
                                         .Select(c => c.ColumnName).Where(c => src.Columns.Contains(c)).ToList();
            // Parameters are numbered by position: the delete binds @0.. to the keys in keylist
            // order, the insert binds @0.. to cols.
            string delete = "Delete From " + table + " Where " + string.Join(" And ", keys.Select((k, i) => k + "=@" + i));
            string insert = "Insert Into " + table + "(" + string.Join(",", cols) + ") Values(" + string.Join(",", cols.Select((c, i) => "@" + i)) + ")";
            Func<object, object> value = v => v is double ? StringFunctions.AsString(v) : v;
            int t = 0;
            SQLiteConnection con = DbConnect.Connection;
            if (con.State != ConnectionState.Open) con.Open();
            using (SQLiteTransaction tran = con.BeginTransaction())
            {
                using (SQLiteCommand cmd = con.CreateCommand())
                {
                    foreach (DataRow dr in src.Rows)
                    {
                        // Each file row first deletes stored rows with its key values, so a
                        // re-import replaces rather than duplicates. Two file rows with the same
                        // key leave only the later one stored, though t counts both inserts. All
                        // rows commit together.
                        DbConnect.BatchSave(cmd, delete, keys.Select(k => value(dr[k])).ToArray());
                        t += DbConnect.BatchSave(cmd, insert, cols.Select(c => value(dr[c])).ToArray());
                    }
                }
                tran.Commit();
            }
            return t;
        }
    }

}
