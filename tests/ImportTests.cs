/*
 * Tests DbTools imports on a new database per test. Files go through DoImport, with the file
 * dialog answered by H.Answer; DataTables go straight into the import methods. The Syn methods
 * copy the ____Export tables, and ImportCommon writes rows over matching keys. Each test checks
 * the message shown and then the table contents.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using McBank;
using McBank.Common;
using McBank.Marker;
using Xunit;

public class ImportTests
{
    /// <summary>
    /// The database comes first, then the subject row, so PickSubject and LoadOption find the
    /// two-question subject.
    /// </summary>
    static void Subject(string nbr = "T1")
    {
        H.NewDb();
        H.Subject(nbr, 2);
        MainForm.PickSubject(nbr);
        DbTools.LoadOption(nbr);
    }

    static string Import(int type, string file)
    {
        // DoImport must return true, and its success message is the last one shown.
        return H.Answer(() => Assert.True(DbTools.DoImport(type)), file: file).Last();
    }

    static string Fails(Func<int> import)
    {
        // result starts at -1, so the assertion proves the import really returned 0; exactly one
        // message must be shown.
        int result = -1;
        var shown = H.Answer(() => result = import());
        Assert.Equal(0, result);
        return shown.Single();
    }

    /// <summary>The subject code is a number, which the file reader types as one; the imports then mark through the standard key.</summary>
    [Fact]
    public void DoImportReadsEachKindFromCsv()
    {
        Subject("205");
        H.Set("205", "AnswerOption", true);
        // The 206 row belongs to another subject and is not counted, so 3 data rows give "2 dòng".
        Assert.Equal("Đã import thành công: 2 dòng.", Import(0, H.Csv("mamon,made", "205,101", "205,102", "206,103")));
        Assert.Equal("101,102", H.Column("Select made From dethi Order By made"));
        Assert.Equal("Đã import thành công: 4 dòng.", Import(1, H.Csv("mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4,troncl5",
            "205,101,1,1,A,B,C,D,", "205,101,2,2,A,B,C,D,", "205,102,1,2,B,A,D,C,", "205,102,2,1,D,C,B,A,")));
        Assert.Equal("2BADC", H.Column("Select cautron||troncl1||troncl2||troncl3||troncl4 From hoanvi Where mamon='205' And made='102' And cauhoi=1"));
        Assert.Equal("Đã import thành công: 2 dòng.", Import(2, H.Csv("mamon,cauhoi,dapan,diem", "205,1,A,5", "205,2,B,5")));
        Assert.Equal("Đã import thành công: 4 dòng.", Import(3, H.Csv("mamon,made,cautron,dapan,diem", "205,101,1,A,5", "205,101,2,B,5", "205,102,1,C,5", "205,102,2,D,5")));
        // Standard-key rows carry an empty made, so they sort first; the rows of version 101 are
        // filtered out.
        Assert.Equal("/A/5,/B/5,102/C/5,102/D/5", H.Column("Select made||'/'||dapan||'/'||diem From dapan Where made<>'101' Order By made,cauhoi"));
        H.Sheet("205", 1, "101", "AB");
        H.Sheet("205", 2, "102", "CB");
        H.Sheet("205", 3, "102", "AB");
        // Sheet 2 answers CB and gets 10 although the imported key of version 102 is CD, so
        // marking goes through the standard key and hoanvi.
        H.Answer(() => DbTools.DoMark("205", true));
        Assert.Equal("10,10,5", H.Column("Select diem From baithi Order By mautin"));
    }

    [Fact]
    public void DoImportReadsTheDataSheetOfAnXlsxFile()
    {
        Subject();
        // The workbook is read from the data folder beside the test binaries and must give the
        // same two codes as the CSV.
        Assert.Equal("Đã import thành công: 2 dòng.", Import(0, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "dethi.xlsx")));
        Assert.Equal("101,102", H.Column("Select made From dethi Order By made"));
    }

    [Fact]
    public void ImportsRejectWhatTheyCheck()
    {
        Subject();
        // No dethi row exists yet, so both imports that carry a made column are refused.
        Assert.Equal("Chưa nhập mã đề.", Fails(() => DbTools.ImportHoanvi(H.Table("mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4", "T1,101,1,1,A,B,C,D"))));
        Assert.Equal("Chưa nhập mã đề.", Fails(() => DbTools.ImportDapanAll(H.Table("mamon,made,cautron,dapan", "T1,101,1,A"))));
        Assert.Equal("Không tìm thấy cột made.", Fails(() => DbTools.ImportDethi(H.Table("mamon", "T1"))));
        // One row for a two-question subject fails the count check.
        Assert.StartsWith("Không đúng số câu hỏi.", Fails(() => DbTools.ImportDapan(H.Table("mamon,cauhoi,dapan", "T1,1,A"))));
        // F is outside the letters the message allows.
        Assert.Equal("Đáp án câu hỏi 2 không đúng (nhập ABCDE).", Fails(() => DbTools.ImportDapan(H.Table("mamon,cauhoi,dapan", "T1,1,A", "T1,2,F"))));
        H.Row("dethi", "T1", "101");
        // In the second row of version 101, A is repeated in place of B.
        Assert.Equal("Đề 101. Hoán vị câu trộn 2 thiếu lựa chọn B.", Fails(() => DbTools.ImportHoanvi(H.Table("mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4",
            "T1,101,1,1,A,B,C,D", "T1,101,2,2,A,A,C,D"))));
        // The first hoanvi row was valid but is not kept, so a refused import writes nothing.
        Assert.Equal("", H.Column("Select made From hoanvi Union All Select made From dapan"));
        // A four-option subject's file needs no fifth option column.
        Assert.Equal(2, DbTools.ImportHoanvi(H.Table("mamon,made,cauhoi,cautron,troncl1,troncl2,troncl3,troncl4", "T1,101,1,1,A,B,C,D", "T1,101,2,2,A,B,C,D")));
    }

    [Fact]
    public void SynCopiesTheExportTablesUnlessTheSubjectHasThem()
    {
        Subject();
        H.Row("____ExportDethi", "T1", "101");
        H.Row("____ExportDapan", "T1", 1, "A");
        H.Row("____ExportHoanvi", "T1", "101", 1, 1, "A", "B", "C", "D", "");
        // With true and a subject that has no data yet, each copy goes ahead without asking.
        Assert.True(DbTools.SynSwapCode(true));
        DbTools.SynStandard(true);
        Assert.True(DbTools.SynSwap(true));
        DbConnect.ExecSql("Update ____ExportDethi Set made='102'");
        DbConnect.ExecSql("Update ____ExportDapan Set dapan='B'");
        DbConnect.ExecSql("Update ____ExportHoanvi Set troncl1='D', troncl4='A'");
        // The export tables now differ, but with true the calls return false and keep the
        // subject's rows.
        Assert.False(DbTools.SynSwapCode(true));
        DbTools.SynStandard(true);
        Assert.False(DbTools.SynSwap(true));
        bool result = true;
        // With false the program asks first, and the No answer leaves the 101/A/ABCD rows in
        // place.
        Assert.Equal("Môn thi đã có mã đề, thay thế?", H.Answer(() => result = DbTools.SynSwapCode(false), DialogResult.No).Single());
        Assert.False(result);
        Assert.Equal("101/A/ABCD", H.Column("Select d.made||'/'||a.dapan||'/'||h.troncl1||troncl2||troncl3||troncl4 From dethi d, dapan a, hoanvi h"));
        // Answering Yes, the default, replaces the codes; the key and swaps follow the same way.
        H.Answer(() => result = DbTools.SynSwapCode(false));
        Assert.True(result);
        H.Answer(() => DbTools.SynStandard(false));
        H.Answer(() => result = DbTools.SynSwap(false));
        Assert.True(result);
        Assert.Equal("102/B/DBCA", H.Column("Select d.made||'/'||a.dapan||'/'||h.troncl1||troncl2||troncl3||troncl4 From dethi d, dapan a, hoanvi h"));
    }

    [Fact]
    public void ImportCommonWritesTheSheetsOverTheSameKeys()
    {
        H.NewDb();
        // Sheets 1 and 3 exist before the import.
        H.Sheet("101", 1, "1", "AAAA");
        H.Sheet("101", 3, "1", "CCCC");
        string csv = H.Csv("mamon,mautin,made,traloi,hoten", "101,1,102,ABCD,An", "101,2,101,DCBA,Bình");
        // Sheet 1 is overwritten, sheet 2 is added, sheet 3 stays as it was, and the extra hoten
        // column does not stop the import.
        Assert.Equal(2, DbTools.ImportCommon(csv, "baithi", "mamon,mautin"));
        Assert.Equal("1/102/ABCD,2/101/DCBA,3/1/CCCC", H.Column("Select mautin||'/'||made||'/'||traloi From baithi Where mamon='101' Order By mautin"));
    }
}
