/*
 * Gives each test a new temporary database through the static DbConnect calls, seeds rows with
 * positional parameters, and reads results back as joined strings so one assertion can check a
 * whole table. Answer runs a call while a WinForms timer polls the open forms every 50 ms: it
 * closes message boxes and records their text, fills or cancels StdPaper, and types into or
 * cancels the file dialog. Test parallelization is turned off for the assembly because the helpers
 * share the static DbConnect state and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using McBank.Common;
using McBank.Lists;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds test databases and answers the windows that the program opens.</summary>
static class H
{
    /// <summary>
    /// The file name is a new GUID, so no test sees another test's rows; every later ExecSql and
    /// Select goes to this file.
    /// </summary>
    public static void NewDb()
    {
        DbConnect.Open(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
    }

    public static Guid Subject(string nbr, int count, Guid? group = null)
    {
        Guid id = Guid.NewGuid();
        // @1 is bound twice, so SubjDescr repeats the code; a null group leaves GroupID null, and
        // the returned id lets a child subject point at this one.
        DbConnect.ExecSql("Insert Into Subject(SubjectID,SubjectNbr,SubjDescr,NoOfQuestions,GroupID) Values(@0,@1,@1,@2,@3)", id, nbr, count, group);
        return id;
    }

    public static void Set(string nbr, string column, object value)
    {
        // The column name is pasted into the SQL text, so it must name a real Subject column; only
        // the value and the code are bound as parameters.
        DbConnect.ExecSql("Update Subject Set " + column + "=@0 Where SubjectNbr=@1", value, nbr);
    }

    public static void Row(string table, params object[] values)
    {
        // There is no column list, so values must fill every column of the table in order; three
        // values build "Values(@0,@1,@2)".
        DbConnect.ExecSql("Insert Into " + table + " Values(" + string.Join(",", values.Select((v, i) => "@" + i)) + ")", values);
    }

    public static void Sheet(string mamon, int mautin, string made, string traloi)
    {
        // The answer string goes into two columns, and the three nulls leave the score columns
        // empty, which Scores prints as "//" until the sheet is marked.
        Row("baithi", mamon, mautin, made, traloi, traloi, null, null, null, 0);
    }

    /// <summary>diem/ketqua/diemtotal of each sheet, in mautin order.</summary>
    public static string Scores(string mamon)
    {
        // Each row becomes "diem/ketqua/diemtotal", for example "10/4/10", and null cells print as
        // empty text.
        return string.Join(" ", DbConnect.Select("Select diem,ketqua,diemtotal From baithi Where mamon=@0 Order By mautin", mamon)
            .AsEnumerable().Select(r => string.Join("/", r.ItemArray.Select(StringFunctions.AsString))));
    }

    public static string Column(string sql, params object[] values)
    {
        // Only the first column of each row is used, and no rows give "".
        return string.Join(",", DbConnect.Select(sql, values).AsEnumerable().Select(r => StringFunctions.AsString(r[0])));
    }

    /// <summary>A table of text cells: the first line names the columns.</summary>
    public static DataTable Table(params string[] lines)
    {
        DataTable dt = new DataTable();
        // Lines are split on bare commas with no quoting, so a cell can't hold a comma; every cell
        // is text.
        foreach (string c in lines[0].Split(',')) dt.Columns.Add(c);
        foreach (string l in lines.Skip(1)) dt.Rows.Add(l.Split(','));
        return dt;
    }

    public static string Csv(params string[] lines)
    {
        string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
        // A newline also follows the last line, so the reader sees a complete final row.
        File.WriteAllText(path, string.Join("\n", lines) + "\n");
        return path;
    }

    /// <summary>
    /// Runs call while a timer answers each window it opens: a message box with answer (its text is
    /// returned), the file dialog with file (cancelled when null), StdPaper with questions (cancelled when 0).
    /// </summary>
    public static List<string> Answer(Action call, DialogResult answer = DialogResult.Yes, string file = null, int questions = 0)
    {
        List<string> shown = new List<string>();
        // A Forms timer ticks through the UI message loop, so it still fires while a modal dialog
        // opened by call runs its own loop.
        Timer timer = new Timer { Interval = 50 };
        timer.Tick += (s, e) =>
        {
            // The list is copied first because closing a form changes Application.OpenForms during
            // the loop.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                // Any form with a private msgbox_text field is handled as the program's message
                // box.
                FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                List<Control> controls = All(f).ToList();
                if (text != null)
                {
                    shown.Add((string)text.GetValue(f));
                    f.DialogResult = answer;
                    f.Close();
                }
                else if (f is StdPaper)
                {
                    if (questions > 0) controls.OfType<NumericUpDown>().First().Value = questions;
                    controls.OfType<Button>().First(b => b.Text == (questions > 0 ? "Lưu" : "Hủy")).PerformClick();
                }
                else if (controls.Any(c => c.Text == "Open"))
                {
                    // The second ComboBox of exactly that type, in depth-first order, is taken as
                    // the file-name box.
                    if (file != null) controls.Where(c => c.GetType() == typeof(ComboBox)).ElementAt(1).Text = file;
                    controls.OfType<Button>().First(b => b.Text == (file != null ? "Open" : "Cancel")).PerformClick();
                }
            }
        };
        timer.Start();
        // The timer stops even when call throws, so it can't answer forms opened later by another
        // test.
        try { call(); }
        finally { timer.Stop(); }
        return shown;
    }

    private static IEnumerable<Control> All(Control c)
    {
        // Walks depth-first, listing each control before its children.
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));
    }
}
