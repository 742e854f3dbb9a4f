/*
 * Tests DbTools.DoMark, ReMark and DoMarkOne on small subjects that Std or the test builds. Each
 * test seeds baithi sheets, marks them through Mark or H.Answer so the dialogs are answered, and
 * compares diem/ketqua/diemtotal strings. Subject options are then changed with H.Set and the same
 * sheets are marked again.
 */
using System.Linq;
using System.Windows.Forms;
using McBank;
using McBank.Common;
using McBank.Marker;
using Xunit;

public class MarkerTests
{
    /// <summary>
    /// Subject T1: 4 questions, standard key ABCD worth 2.5 each, version 101 as printed, version 102
    /// with the questions reversed and the options turned (its key is CBAD).
    /// </summary>
    internal static void Std(bool withStd = true)
    {
        H.NewDb();
        H.Subject("T1", 4);
        // withStd=false turns AnswerOption off, so tests must add per-version dapan rows for a
        // sheet to score.
        H.Set("T1", "AnswerOption", withStd);
        H.Row("dethi", "T1", "101");
        H.Row("dethi", "T1", "102");
        for (int q = 1; q <= 4; q++)
        {
            // The empty made marks these rows as the standard key, and the trailing 0 fills
            // diemtru.
            H.Row("dapan", "T1", "", q, "ABCD".Substring(q - 1, 1), 2.5, 0);
            H.Row("hoanvi", "T1", "101", q, q, "A", "B", "C", "D", "");
            // Version 102 prints question q from original question 5-q, so printed question 1 is
            // original question 4.
            H.Row("hoanvi", "T1", "102", q, 5 - q, "B", "C", "D", "A", "");
        }
        MainForm.PickSubject("T1");
    }

    static int Mark(string mamon = "T1", bool fitPP = true, int questions = 0)
    {
        int changed = 0;
        // A count above 0 fills and saves StdPaper; 0 cancels it.
        H.Answer(() => changed = DbTools.DoMark(mamon, fitPP), questions: questions);
        return changed;
    }

    [Fact]
    public void DoMarkScoresThroughTheShuffleFormulas()
    {
        Std();
        H.Sheet("T1", 1, "101", "ABCD");
        H.Sheet("T1", 2, "102", "CBAD");
        H.Sheet("T1", 3, "102", "ABCD");
        int changed = 0;
        var shown = H.Answer(() => changed = DbTools.DoMark("T1", true));
        Assert.Equal(3, changed);
        // Sheet 3 answers version 102 with 101's key ABCD and gets 2 of 4 right, so it scores 5.
        Assert.Equal("10/4/10 10/4/10 5/2/5", H.Scores("T1"));
        // The 20-sheet notice appears even with only three sheets.
        Assert.Contains("Phần mềm chưa đăng ký, chỉ chấm được 20 bài thi.", shown);
        // Without fitPP each sheet takes its best version.
        Mark(fitPP: false);
        Assert.Equal("10,10,10", H.Column("Select diem From baithi Order By mautin"));
    }

    [Fact]
    public void DoMarkUsesPerVersionKeysOrOneKeyWhenSwapsAreSkipped()
    {
        Std(false);
        for (int q = 1; q <= 4; q++) H.Row("dapan", "T1", "101", q, "DCBA".Substring(q - 1, 1), 2.5, 0);
        H.Sheet("T1", 1, "101", "DCBA");
        H.Sheet("T1", 2, "102", "ABCD");
        Mark();
        // Only version 101 has its own key, DCBA, so the version 102 sheet scores 0.
        Assert.Equal("10/4/10 0/0/0", H.Scores("T1"));
        H.Set("T1", "SkipSwap", true);
        Mark();
        // With swaps skipped, both versions are marked against the standard key ABCD, which flips
        // the two results.
        Assert.Equal("0/0/0 10/4/10", H.Scores("T1"));
    }

    [Fact]
    public void DoMarkCombinesOptionalSections()
    {
        Std();
        H.Set("T1", "From1", 3); H.Set("T1", "NoQuest1", 1);
        H.Set("T1", "From2", 4); H.Set("T1", "NoQuest2", 1);
        H.Set("T1", "Minus", 10);
        // Section 1 is question 3 and section 2 is question 4; Minus is 10.
        H.Sheet("T1", 1, "101", "AB-D");
        H.Sheet("T1", 2, "101", "ABCD");
        H.Sheet("T1", 3, "101", "AB--");
        Mark();
        // One section answered: 7.5 less 10% is 6.75, rounded to 7; both answered zeroes the sheet; neither keeps the 5.
        Assert.Equal("7/3/7 0/4/0 5/2/5", H.Scores("T1"));
        H.Set("T1", "MarkOpt", 3);
        Mark();
        // With MarkOpt set to 3, the sheet that answered both sections gets 7 like sheet 1 instead
        // of 0.
        Assert.Equal("7/3/7 7/4/7 5/2/5", H.Scores("T1"));
    }

    [Fact]
    public void DoMarkAppliesNegativePointsPenaltiesRoundingAndLimits()
    {
        Std();
        DbConnect.ExecSql("Update dapan Set diem=-2.5 Where cauhoi=1");
        DbConnect.ExecSql("Update dapan Set diemtru=1 Where cauhoi=2");
        DbConnect.ExecSql("Update dapan Set diem=2.3 Where cauhoi=3");
        H.Set("T1", "MinPoint", 2);
        H.Set("T1", "MaxPoint", 9);
        H.Sheet("T1", 1, "101", "CCC-");
        H.Sheet("T1", 2, "101", "DDDA");
        H.Sheet("T1", 3, "101", "ABCD");
        Mark();
        // 2.5 given - 1 penalty + 2.3 = 3.8 -> 4; 2.5 - 1 = 1.5 -> MinPoint 2; 9.8 -> 10 -> MaxPoint 9.
        Assert.Equal("4/2/4 2/1/2 9/4/9", H.Scores("T1"));
    }

    [Fact]
    public void DoMarkConvertsThroughQuidiem()
    {
        Std();
        H.Set("T1", "quidiem", "[{\"Diem\":0,\"Quidoi\":0},{\"Diem\":50,\"Quidoi\":6},{\"Diem\":75,\"Quidoi\":8}]");
        H.Sheet("T1", 1, "101", "ABCA");
        H.Sheet("T1", 2, "101", "AAAA");
        Mark();
        // Three of four right is 75, which the table turns into 8; 25 is under the 50 step, so it
        // gives 0. diemtotal keeps the percent.
        Assert.Equal("8/3/75 0/1/25", H.Scores("T1"));
        // Without a table the subject is marked by points again.
        H.Set("T1", "quidiem", null);
        Mark();
        Assert.Equal("7.5/3/7.5 2.5/1/2.5", H.Scores("T1"));
    }

    [Fact]
    public void DoMarkReadsAChildSubjectAfterTheKeysOfTheOnesBefore()
    {
        H.NewDb();
        var g = H.Subject("G", 6);
        H.Subject("C1", 4, g);
        H.Subject("C2", 2, g);
        // SkipSwap and AnswerOption are set on group G only, yet C2 is marked with them.
        H.Set("G", "SkipSwap", true);
        H.Set("G", "AnswerOption", true);
        for (int q = 1; q <= 4; q++) H.Row("dapan", "C1", "", q, "ABCD".Substring(q - 1, 1), 2.5, 0);
        H.Row("dapan", "C2", "", 1, "D", 5, 0);
        H.Row("dapan", "C2", "", 2, "A", 5, 0);
        H.Sheet("C2", 1, "", "DA");
        H.Sheet("C2", 2, "", "DAAB");
        MainForm.PickSubject("C2");
        Mark("C2");
        Assert.Equal("10/2/10 10/2/10", H.Scores("C2"));
        // The optional sections count within the child's own answers: both answered, the better one counts.
        H.Set("C2", "From1", 1); H.Set("C2", "NoQuest1", 1);
        H.Set("C2", "From2", 2); H.Set("C2", "NoQuest2", 1);
        H.Set("C2", "MarkOpt", 1);
        Mark("C2");
        // Each question is worth 5, so the better section alone gives 5.
        Assert.Equal("5/2/5 5/2/5", H.Scores("C2"));
    }

    [Fact]
    public void DoMarkRefusesABadOptionalRangeOrShortSheets()
    {
        Std();
        // Two questions from question 4 run past the subject's four questions.
        H.Set("T1", "From2", 4); H.Set("T1", "NoQuest2", 2);
        var shown = H.Answer(() => Assert.Equal(-1, DbTools.DoMark("T1", true)));
        Assert.Equal("Nhiệm ý 2 không đúng, vào 'Môn thi/Xem-Sửa môn thi' để sửa lại!", shown.Single());
        H.Set("T1", "NoQuest2", 0);
        // Three answers for a four-question subject makes the sheet short.
        H.Sheet("T1", 1, "101", "ABC");
        shown = H.Answer(() => Assert.Equal(-1, DbTools.DoMark("T1", true)));
        Assert.StartsWith("Số câu bài làm thấp hơn", shown.Last());
    }

    [Fact]
    public void DoMarkAsksTheQuestionCountFirst()
    {
        Std();
        H.Set("T1", "NoOfQuestions", 0);
        H.Sheet("T1", 1, "101", "ABCD");
        // Cancelling StdPaper when NoOfQuestions is 0 marks nothing.
        Assert.Equal(0, Mark());
        // Saving 4 stores the count in Subject, and then the sheet is marked.
        Assert.Equal(1, Mark(questions: 4));
        Assert.Equal("4", H.Column("Select NoOfQuestions From Subject"));
        Assert.Equal("10/4/10", H.Scores("T1"));
    }

    [Fact]
    public void DoMarkMarksOnlyTwentySheetsUnregistered()
    {
        Std();
        for (int i = 1; i <= 21; i++) H.Sheet("T1", i, "101", "ABCD");
        Assert.Equal(20, Mark());
        // The 21st sheet stays unmarked, so its score columns print empty.
        Assert.Equal("//", H.Scores("T1").Split(' ').Last());
    }

    [Fact]
    public void ReMarkTakesOnlyFlaggedOrChangedSheets()
    {
        Std();
        for (int i = 1; i <= 3; i++) H.Sheet("T1", i, "101", "ABCD");
        Mark();
        // Sheet 1 changes traloi and traloi0 together, so it doesn't count as changed; sheet 2
        // differs from traloi0; sheet 3 is flagged by xoa=1.
        DbConnect.ExecSql("Update baithi Set traloi='AAAA', traloi0=Case mautin When 2 Then traloi0 Else 'AAAA' End, xoa=Case mautin When 3 Then 1 Else 0 End");
        int changed = 0;
        H.Answer(() => changed = DbTools.ReMark("T1", true));
        Assert.Equal(2, changed);
        // Sheet 1 keeps its earlier 10, and the two re-marked sheets get 1 of 4 right.
        Assert.Equal("10/4/10 2.5/1/2.5 2.5/1/2.5", H.Scores("T1"));
    }

    [Fact]
    public void DoMarkOneScoresOneAnswerString()
    {
        Std();
        // DoMarkOne reads the options that LoadOption sets up, so the options must be loaded
        // first.
        DbTools.LoadOption("T1");
        int cnt;
        // CBAA against 102's key CBAD gets 3 of 4 right: 7.5.
        Assert.Equal(7.5m, DbTools.DoMarkOne("T1", "102", "CBAA", out cnt));
        Assert.Equal(3, cnt);
        // A code with no version rows scores 0.
        Assert.Equal(0m, DbTools.DoMarkOne("T1", "999", "CBAD", out cnt));
        // With swaps skipped every sheet is marked against the one key, as DoMark does.
        H.Set("T1", "SkipSwap", true);
        // The changed SkipSwap only takes effect after the options are loaded again.
        DbTools.LoadOption("T1");
        Assert.Equal(10m, DbTools.DoMarkOne("T1", "102", "ABCD", out cnt));
    }
}
