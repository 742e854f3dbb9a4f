/*
 * Tests that render questions from a small seeded bank into new Word documents through Office
 * interop, then check the text, font looks and option buttons that PrintCommon and
 * MainForm.PrintPaper produce. Each test calls Bank first, which rebuilds the database and seeds
 * one subject, then uses Row to fetch the question row that a print method takes. Doc and Text
 * give each print call a fresh document, and Look reads the font at a piece of that document's
 * text. WithAnswerTable reruns one check in a separate application domain whose settings differ.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using McBank;
using McBank.Common;
using McBank.Print;
using Microsoft.Office.Interop.Word;
using Xunit;

public class PrintTests
{
    /// <summary>
    /// The expected texts put this character after each table row, and "\a" after each cell.
    /// </summary>
    const string Row1 = "\u001E";
    /// <summary>
    /// Set by Bank and read by Quest and PrintGroup, so Bank must run before them in the same
    /// application domain.
    /// </summary>
    static Guid paper;

    /// <summary>
    /// Paper P: q1 (key B, shown shuffled 2,1,3,4, so at A), q2 a parent of c1 and c2 (c2 holds only its tag,
    /// shown 4,3,2,1), q3 without answers (key C). Groups 1 and 2.
    /// </summary>
    internal static void Bank()
    {
        H.NewDb();
        paper = H.Subject("P", 4);
        MainForm.PickSubject("P");
        Guid q2 = Guid.NewGuid();
        // The key is 2 (q1b), and the shown order 2,1,3,4 puts q1b first, so the printed "A. q1b"
        // is the correct answer.
        Quest(Guid.NewGuid(), null, "q1", "Thủ đô?", 2, 0, 0, false, 1, 1, "2,1,3,4,5");
        Quest(q2, null, "q2", "Đọc, trả lời câu [<1>] đến [<2>]; {<1>}-{<2>}.", 0, 0, 2, false, 2, 1, "1,2,3,4,5");
        Quest(Guid.NewGuid(), q2, "c1", "(<1>) Một", 1, 1, 0, false, 3, 1, "1,2,3,4,5");
        // The shown order 4,3,2,1 reverses the answers, so the key 3 (c2c) prints at B.
        Quest(Guid.NewGuid(), q2, "c2", "(<2>)", 3, 2, 0, false, 4, 1, "4,3,2,1,5");
        Quest(Guid.NewGuid(), null, "q3", "Tự luận", 3, 0, 0, true, 5, 2, "1,2,3,4,5");
        H.Row("SamplePaperGroup", paper, 1, Encoding.UTF8.GetBytes("Phần I"));
        H.Row("SamplePaperGroup", paper, 2, Encoding.UTF8.GetBytes("Phần II"));
    }

    static void Quest(Guid id, Guid? parent, string nbr, string text, int key, int order, int children, bool skip, int orderNo, int group, string shown)
    {
        // The SQL "||" builds the answers from the question number, e.g. q1 gets q1a to q1d, and
        // ChildYN is true exactly when a parent is given.
        DbConnect.ExecSql("Insert Into Question(QuestionID,SubjectID,ParentID,QuestionNbr,Question,ChildYN,ChildOrderNo,NoOfChildren,SkipAnswersYN,"
            + "TheAnswer,Answer1,Answer2,Answer3,Answer4,AuthorName,InputDate) Values(@0,@1,@2,@3,@4,@5,@6,@7,@8,@9,@3||'a',@3||'b',@3||'c',@3||'d','An','2026-12-01')",
            id, paper, parent, nbr, text, parent != null, order, children, skip, key);
        // The content row is paper, question, order, group, then each value of the comma list as a
        // string.
        H.Row("SamplePaperContent", new object[] { paper, id, orderNo, group }.Concat(shown.Split(',').Cast<object>()).ToArray());
    }

    public static DataRow Row(string nbr, string from = "vSamplePaperContent")
    {
        // The default view gives the paper's shown order, while "Question" reads the bank as
        // stored; Rows[0] needs a matching row.
        return DbConnect.Select("Select * From " + from + " Where QuestionNbr=@0", nbr).Rows[0];
    }

    static Document Doc(Action<Document> print)
    {
        // Each call starts its own Word application and document.
        Document doc = new Application().Documents.Add();
        print(doc);
        return doc;
    }

    static string Text(Action<Document> print)
    {
        return Doc(print).Content.Text;
    }

    /// <summary>The colour and underline of the first place where s stands.</summary>
    public static string Look(Document doc, string s)
    {
        Range r = doc.Content;
        // Only the first occurrence of s is measured.
        r.SetRange(r.Text.IndexOf(s), r.Text.IndexOf(s) + s.Length);
        // Joining the two enum values gives their names, e.g. "wdColorRed wdUnderlineDouble".
        return r.Font.Color + " " + r.Font.Underline;
    }

    /// <summary>Runs test in a new application domain whose configuration sets AnswerTable to "1".</summary>
    static void WithAnswerTable(CrossAppDomainDelegate test)
    {
        string config = Path.GetTempFileName();
        File.WriteAllText(config, "<configuration><appSettings><add key='AnswerTable' value='1'/></appSettings></configuration>");
        // The new domain reads its appSettings from the temp file, so the setting reaches only
        // code run inside it.
        AppDomain domain = AppDomain.CreateDomain("AnswerTable", null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        // Unloading in finally drops the domain even when an assertion fails.
        try { domain.DoCallBack(test); }
        finally { AppDomain.Unload(domain); }
    }

    static void AnswersStayInATable()
    {
        // Static fields such as paper are separate per domain, so the bank is seeded again here.
        Bank();
        Document doc = Doc(d => PrintCommon.S_PrintExamQuest(d, Row("q1"), 5, false, 2));
        // With the setting, the four answers become cells of one table row rather than
        // tab-separated text.
        Assert.Equal("Câu 5: Thủ đô?\rA. q1b\aB. q1a\aC. q1c\aD. q1d\a" + Row1 + "\r", doc.Content.Text);
        Assert.Single(doc.Tables);
    }

    [Fact]
    public void S_PrintExamQuestWritesTheNumberAndTheAnswers()
    {
        Bank();
        // The last argument picks the form: 0 gives no number and stored order, 1 adds the code
        // "(Q1)", 2 gives only the number; 1 and 2 use the shown order.
        Assert.Equal("Thủ đô?\rA. q1a\tB. q1b\tC. q1c\tD. q1d\r\r", Text(d => PrintCommon.S_PrintExamQuest(d, Row("q1"), 5, false, 0)));
        Assert.Equal("Câu 5 (Q1): Thủ đô?\rA. q1b\tB. q1a\tC. q1c\tD. q1d\r\r", Text(d => PrintCommon.S_PrintExamQuest(d, Row("q1"), 5, false, 1)));
        Assert.Equal("Câu 5: Thủ đô?\rA. q1b\tB. q1a\tC. q1c\tD. q1d\r\r", Text(d => PrintCommon.S_PrintExamQuest(d, Row("q1"), 5, false, 2)));
        // A question that holds only its tag takes its answers on its own line.
        Assert.Equal("Câu 7: \tA. c2d\tB. c2c\r\tC. c2b\tD. c2a\r\r", Text(d => PrintCommon.S_PrintExamQuest(d, Row("c2"), 7, false, 2)));
        // With the key flag, the correct answer is red with a double underline, the others light
        // blue, and the number blue.
        Document key = Doc(d => PrintCommon.S_PrintExamQuest(d, Row("q1"), 1, true, 2));
        Assert.Equal("wdColorRed wdUnderlineDouble", Look(key, "A. "));
        Assert.Equal("wdColorLightBlue wdUnderlineNone", Look(key, "B. "));
        Assert.Equal("wdColorBlue wdUnderlineNone", Look(key, "Câu 1:"));
        key = Doc(d => PrintCommon.S_PrintExamQuest(d, Row("q3"), 2, true, 2));
        // q3 skips answers, so the key prints the answer letter on its own line instead.
        Assert.EndsWith("Tự luận\r\rĐáp án: C\r", key.Content.Text);
        Assert.Equal("wdColorRed wdUnderlineDouble", Look(key, "C\r"));
        WithAnswerTable(AnswersStayInATable);
    }

    [Fact]
    public void M_PrintExamQuestNumbersTheChildrenOnFromTheParent()
    {
        Bank();
        // Children are numbered on from 3: the parent's [<1>] and {<1>} become 3, the tags <2>
        // become 4, and c1's tag leaves a double space after "Câu 3:".
        string text = Text(d => PrintCommon.M_PrintExamQuest(d, Row("q2"), 3, false, 2));
        Assert.Equal("\rĐọc, trả lời câu 3 đến 4; 3-4.\rCâu 3:  Một\rA. c1a\tB. c1b\tC. c1c\tD. c1d\rCâu 4: \tA. c2d\tB. c2c\r\tC. c2b\tD. c2a\r\r", text);
        // From the bank the children come in ChildOrderNo order, as stored.
        text = Text(d => PrintCommon.M_PrintExamQuest(d, Row("q2", "Question"), 3, false, 1));
        Assert.Equal("\rQ2[2]\rĐọc, trả lời câu 3 đến 4; 3-4.\rCâu 3:  Một\rA. c1a\tB. c1b\tC. c1c\tD. c1d\rCâu 4: \tA. c2a\tB. c2b\r\tC. c2c\tD. c2d\r\r", text);
    }

    [Fact]
    public void PrintForWebPutsAnOptionOnEachAnswer()
    {
        Bank();
        Document doc = Doc(d => { PrintCommon.S_PrintWeb(d, Row("q1"), 1); PrintCommon.M_PrintForWeb(d, Row("q2"), 2); });
        // Each answer gets one option button with values 1 to 4, twelve buttons for the three
        // answered questions.
        Assert.Equal("Q1_1=1 Q1_1=2 Q1_1=3 Q1_1=4 Q2_3=1 Q2_3=2 Q2_3=3 Q2_3=4 Q3_4=1 Q3_4=2 Q3_4=3 Q3_4=4",
            string.Join(" ", doc.InlineShapes.Select(s => (OptionButton)s.OLEFormat.Object).Select(o => o.HTMLName + "=" + o.Value)));
        Assert.StartsWith("Câu 1: Thủ đô?\rA. q1b\rB. q1a\rC. q1c\rD. q1d\r", doc.Content.Text);
    }

    [Fact]
    public void PrintQuestionInfoWritesTheInformationAndTheChildrenTables()
    {
        Bank();
        string text = Text(d => PrintCommon.S_PrintQuestionInfo(d, (Guid)Row("q1")["QuestionID"]));
        // Cells end with "\a" and rows with Row1, so empty cells show as runs of "\a".
        Assert.StartsWith("Mã câu hỏi\aQ1\a\a\a" + Row1 + "\a\a\a\a" + Row1 + "Môn thi\aP\a" + Row1 + "Chuyên môn\a\a" + Row1, text);
        Assert.Contains("Đáp án\aB\a\a\a" + Row1 + "Người nhập\aAn\a\a\a" + Row1 + "Ngày nhập\a01/12/2026\a", text);
        text = Text(d => PrintCommon.M_PrintQuestionInfo(d, (Guid)Row("q2")["QuestionID"]));
        // The children table has a two-row header, then one row per child with its key letter.
        Assert.Contains("\rThuộc tính câu hỏi con\r" + "Câu\aĐáp án\aCho hoán vị\aĐộ khó\aĐộ phân biệt\a" + Row1
            + "\a\a\aChủ quan\aKhách quan\aChủ quan\aKhách quan\a" + Row1 + "1\aA\a\a\a\a\a\a" + Row1 + "2\aC\a", text);
    }

    [Fact]
    public void PrintGroupWritesTheGroupAsANewLastParagraph()
    {
        Bank();
        // The group title is stored as UTF-8 bytes and comes back as the last paragraph, after the
        // question.
        Assert.Equal("Câu 1: Thủ đô?\rA. q1b\tB. q1a\tC. q1c\tD. q1d\r\rPhần I\r", Text(d => { PrintCommon.S_PrintExamQuest(d, Row("q1"), 1, false, 2); PrintCommon.PrintGroup(d, paper, "1"); }));
    }

    [Fact]
    public void AnswerLayoutFitsTheLongestAnswerInTheWidth()
    {
        int cols = 0, rows = 0;
        float width = 0;
        Func<int, int, string> layout = (len, count) =>
        {
            PrintCommon.AnswerLayout(594, 72, 72, 50, len, count, ref cols, ref rows, ref width);
            return cols + "x" + rows + "/" + width;
        };
        // The expected values fit 594 less 72, 72 and 50, leaving 400 split evenly: length 90 fits
        // 100 so four columns; 130 fits 200 so two columns and two rows; 150 with five answers
        // needs three rows.
        Assert.Equal("4x1/100", layout(90, 4));
        Assert.Equal("2x3/200", layout(150, 5));
        Assert.Equal("2x2/200", layout(130, 4));
        Assert.Equal("1x4/400", layout(900, 4));
        // For four answers of length 130 the table matches the 2x2 layout; a length of 0 gives one
        // column.
        Table table = PrintCommon.GetAnswerLayout(new Application().Documents.Add(), 4, 130);
        Assert.Equal("2 2", table.Columns.Count + " " + table.Range.Text.Count(c => c == '\u001E'));
        Assert.Single(PrintCommon.GetAnswerLayout(new Application().Documents.Add(), 4, 0).Columns);
    }

    [Fact]
    public void PrintPaperPrintsEachGroupAndNumbersTheQuestionsOn()
    {
        Bank();
        // Each group starts with its title paragraph, and numbers run on across groups: q1 is 1,
        // its children 2 and 3, q3 is 4.
        Assert.Equal("\rPhần I\rCâu 1: Thủ đô?\rA. q1b\tB. q1a\tC. q1c\tD. q1d\r\rĐọc, trả lời câu 2 đến 3; 2-3.\rCâu 2:  Một\r"
            + "A. c1a\tB. c1b\tC. c1c\tD. c1d\rCâu 3: \tA. c2d\tB. c2c\r\tC. c2b\tD. c2a\r\rPhần II\rCâu 4: Tự luận\r\r", MainForm.PrintPaper(0).Content.Text);
        Assert.Equal("wdColorRed wdUnderlineDouble", Look(MainForm.PrintPaper(1), "A. "));
        // Mode 2 is the web form, with option buttons.
        Document web = MainForm.PrintPaper(2);
        Assert.Equal(16, web.InlineShapes.Count);
        Assert.StartsWith("\rPhần I\rCâu 1: Thủ đô?\r", web.Content.Text);
        // Mode 3 prints information sheets, with a page break before each group.
        string sheets = MainForm.PrintPaper(3).Content.Text;
        Assert.StartsWith("\rPhần I\rMã câu hỏi\aQ1\a", sheets);
        Assert.Contains("\f\rPhần II\rMã câu hỏi\aQ3\a", sheets);
        Assert.Equal(2, sheets.Count(c => c == '\f'));
    }
}
