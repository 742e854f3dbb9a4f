// Stand-in for Microsoft Word, a host program that these machines lack, in the namespace of its interop
// assembly (Microsoft.Office.Interop.Word); only the members the program calls. A document is its text,
// addressed by character positions, with the character formatting kept per character. Paragraphs end with
// '\r' and the text always ends with one. A table sits in the text as cells each closed by an end-of-cell
// mark and rows each closed by an end-of-row mark; both marks end paragraphs too, and so does a page break.
// Paragraph formatting is taken and not kept.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Microsoft.Office.Interop.Word
{
    public enum WdColor { wdColorAutomatic = -16777216, wdColorBlue = 16711680, wdColorRed = 255, wdColorLightBlue = 16737843 }
    public enum WdUnderline { wdUnderlineNone = 0, wdUnderlineDouble = 3 }
    public enum WdParagraphAlignment { wdAlignParagraphCenter = 1, wdAlignParagraphJustify = 3 }
    public enum WdCellVerticalAlignment { wdCellAlignVerticalCenter = 1 }
    public enum WdAutoFitBehavior { wdAutoFitFixed = 0, wdAutoFitContent = 1, wdAutoFitWindow = 2 }
    public enum WdDefaultTableBehavior { wdWord9TableBehavior = 1 }
    public enum WdTableFieldSeparator { wdSeparateByTabs = 1 }
    public enum WdCollapseDirection { wdCollapseEnd = 0 }
    public enum WdBreakType { wdPageBreak = 7 }
    public enum WdFindWrap { wdFindContinue = 1 }
    public enum WdReplace { wdReplaceAll = 2 }
    public enum WdCharacterWidth { wdWidthFullWidth = 7 }

    public class Application
    {
        private bool visible;
        public Documents Documents { get; private set; }

        public Application()
        {
            Documents = new Documents(this);
        }

        public float CentimetersToPoints(float centimeters)
        {
            return centimeters * 72f / 2.54f;
        }

        /// <summary>Set to true, shows each document's text with its bold, italic, colour and underline in a window.</summary>
        public bool Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                // Here each document opens as a read-only RichTextBox window, again on every set
                // to true; Word shows its own application window.
                if (value) foreach (Document d in Documents) d.Show();
            }
        }
    }

    public class Documents : List<Document>
    {
        private readonly Application application;

        internal Documents(Application application)
        {
            this.application = application;
        }

        public Document Add()
        {
            Document d = new Document(application);
            Add(d);
            return d;
        }
    }

    internal struct Fmt
    {
        public string Name;
        public float Size;
        public int Bold, Italic;
        public WdUnderline Underline;
        public WdColor Color;
        public static readonly Fmt Normal = new Fmt { Name = "Times New Roman", Size = 12, Color = WdColor.wdColorAutomatic };
    }

    public class Document
    {
        public const char CellMark = '\a', RowMark = '\u001E';
        internal readonly StringBuilder text = new StringBuilder("\r");
        internal readonly List<Fmt> fmts = new List<Fmt> { Fmt.Normal };
        internal readonly List<Table> tables = new List<Table>();
        private readonly List<WeakReference<Range>> ranges = new List<WeakReference<Range>>();

        internal Document(Application application)
        {
            Application = application;
            InlineShapes = new InlineShapes();
            PageSetup = new PageSetup();
        }

        public Application Application { get; private set; }
        public InlineShapes InlineShapes { get; private set; }
        public PageSetup PageSetup { get; private set; }
        /// <summary>
        /// Always empty here; in Word it lists the document's floating shapes.
        /// </summary>
        public Shape[] Shapes { get { return new Shape[0]; } }
        public Range Content { get { return Range(0, text.Length); } }
        public Paragraphs Paragraphs { get { return new Paragraphs(this, 0, text.Length); } }
        public Tables Tables { get { return new Tables(this); } }

        internal Range Range(int start, int end)
        {
            Range r = new Range(this, start, end);
            ranges.Add(new WeakReference<Range>(r));
            return r;
        }

        internal static bool EndsParagraph(char c)
        {
            return c == '\r' || c == CellMark || c == RowMark || c == '\f';
        }

        /// <summary>
        /// Puts s in place of [a, b). Every range in use but self shifts: one that starts at a stays there
        /// and takes in the new text, one that ends at a doesn't.
        /// </summary>
        internal void Replace(int a, int b, string s, Range self)
        {
            text.Remove(a, b - a).Insert(a, s);
            fmts.RemoveRange(a, b - a);
            // Inserted text takes the default format here, whereas Word gives it the formatting of
            // the text around it.
            fmts.InsertRange(a, Enumerable.Repeat(Fmt.Normal, s.Length));
            int delta = s.Length - (b - a);
            Range r;
            ranges.RemoveAll(w => !w.TryGetTarget(out r));
            foreach (WeakReference<Range> w in ranges)
            {
                if (!w.TryGetTarget(out r) || r == self) continue;
                r.Start = r.Start <= a ? r.Start : r.Start >= b ? r.Start + delta : a;
                r.End = r.End <= a ? r.End : r.End >= b ? r.End + delta : a + s.Length;
            }
            if (text.Length == 0 || text[text.Length - 1] != '\r') Replace(text.Length, text.Length, "\r", null);
        }

        internal void Show()
        {
            RichTextBox box = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.White };
            Form form = new Form { Text = "Word", Width = 800, Height = 600 };
            form.Controls.Add(box);
            form.Show();
            // Run by run, each with its format set before its text: Mono's RichTextBox fails on formats
            // selected over text set at once, and draws a tab between two fonts over its neighbours.
            for (int i = 0, j; i < fmts.Count; i = j)
            {
                for (j = i + 1; j < fmts.Count && fmts[j].Equals(fmts[i]); j++) { }
                Fmt f = fmts[i];
                box.SelectionFont = new System.Drawing.Font(f.Name, f.Size, (f.Bold != 0 ? FontStyle.Bold : 0)
                    | (f.Italic != 0 ? FontStyle.Italic : 0) | (f.Underline != WdUnderline.wdUnderlineNone ? FontStyle.Underline : 0));
                box.SelectionColor = f.Color == WdColor.wdColorAutomatic ? Color.Black : ColorTranslator.FromWin32((int)f.Color);
                box.AppendText(text.ToString(i, j - i).Replace('\r', '\n').Replace(CellMark, '\t').Replace(RowMark, '\n').Replace('\f', '\n').Replace("\t", "    "));
            }
            box.Select(0, 0);
        }
    }

    /// <summary>
    /// Fixed values that change nothing when set; Word reads and applies the document's own page
    /// setup.
    /// </summary>
    public class PageSetup
    {
        /// <summary>An A4 page, in points.</summary>
        public float PageWidth = 595.3f, LeftMargin = 72f, RightMargin = 72f;
    }

    public class Range
    {
        internal Range(Document document, int start, int end)
        {
            Document = document;
            Start = start;
            End = end;
        }

        public Document Document { get; private set; }
        public int Start { get; set; }
        public int End { get; set; }

        /// <summary>Setting it keeps a closing cell, row or final paragraph mark, as Word does.</summary>
        public string Text
        {
            get { return End > Start ? Document.text.ToString(Start, Math.Min(End, Document.text.Length) - Start) : ""; }
            set
            {
                int keep = End > Start && (End == Document.text.Length || Document.text[End - 1] == Document.CellMark || Document.text[End - 1] == Document.RowMark) ? 1 : 0;
                Document.Replace(Start, End - keep, value, this);
                End = Start + value.Length + keep;
            }
        }

        public void InsertBefore(string s)
        {
            Document.Replace(Start, Start, s, this);
            End += s.Length;
        }

        public void InsertAfter(string s)
        {
            Document.Replace(End, End, s, this);
            End += s.Length;
        }

        public void InsertParagraphAfter()
        {
            InsertAfter("\r");
        }

        /// <summary>
        /// The type is ignored and a page break always goes after the range; Word inserts the break
        /// given and replaces a range that isn't collapsed.
        /// </summary>
        public void InsertBreak(ref object type)
        {
            InsertAfter("\f");
        }

        public void Collapse(ref object direction)
        {
            if (Equals(direction, WdCollapseDirection.wdCollapseEnd)) Start = End;
            else End = Start;
        }

        public void SetRange(int start, int end)
        {
            Start = start;
            End = end;
        }

        /// <summary>
        /// Does nothing here; Word selects the range in its window.
        /// </summary>
        public void Select() { }

        public Paragraphs Paragraphs { get { return new Paragraphs(Document, Start, End); } }
        /// <summary>
        /// A new object on each call, so what is set on it is lost; in Word it formats the range's
        /// paragraphs.
        /// </summary>
        public ParagraphFormat ParagraphFormat { get { return new ParagraphFormat(); } }
        /// <summary>
        /// All the document's tables, not just those inside the range as in Word.
        /// </summary>
        public Tables Tables { get { return Document.Tables; } }
        /// <summary>
        /// All the document's inline shapes, not just those inside the range as in Word.
        /// </summary>
        public InlineShapes InlineShapes { get { return Document.InlineShapes; } }
        public Find Find { get { return new Find(this); } }

        public Font Font
        {
            get { return new Font(this); }
            set { value.ApplyTo(new Font(this)); }
        }

        public WdUnderline Underline
        {
            get { return Font.Underline; }
            set { Font.Underline = value; }
        }
    }

    /// <summary>A range's character formatting, or, made with new Font(), one to give a range.</summary>
    public class Font
    {
        private readonly Range range;
        private readonly List<Action<Font>> sets = new List<Action<Font>>();

        public Font() { }

        internal Font(Range range)
        {
            this.range = range;
        }

        private Fmt First { get { return range != null && range.Start < range.End ? range.Document.fmts[range.Start] : Fmt.Normal; } }

        private void Set(Action<Font> again, Func<Fmt, Fmt> change)
        {
            if (range == null) { sets.Add(again); return; }
            List<Fmt> fmts = range.Document.fmts;
            for (int i = Math.Max(0, range.Start); i < Math.Min(range.End, fmts.Count); i++) fmts[i] = change(fmts[i]);
        }

        internal void ApplyTo(Font font)
        {
            foreach (Action<Font> set in sets) set(font);
        }

        public string Name
        {
            get { return First.Name; }
            set { Set(f => f.Name = value, x => { x.Name = value; return x; }); }
        }

        public float Size
        {
            get { return First.Size; }
            set { Set(f => f.Size = value, x => { x.Size = value; return x; }); }
        }

        public int Bold
        {
            get { return First.Bold; }
            set { Set(f => f.Bold = value, x => { x.Bold = value; return x; }); }
        }

        public int Italic
        {
            get { return First.Italic; }
            set { Set(f => f.Italic = value, x => { x.Italic = value; return x; }); }
        }

        public WdUnderline Underline
        {
            get { return First.Underline; }
            set { Set(f => f.Underline = value, x => { x.Underline = value; return x; }); }
        }

        public WdColor Color
        {
            get { return First.Color; }
            set { Set(f => f.Color = value, x => { x.Color = value; return x; }); }
        }
    }

    public class ParagraphFormat
    {
        public WdParagraphAlignment Alignment { get; set; }
        public float FirstLineIndent { get; set; }
        public float LeftIndent { get; set; }
        public float SpaceBefore { get; set; }
    }

    public class Paragraph : ParagraphFormat
    {
        public Range Range { get; internal set; }
        public ParagraphFormat Format { get { return this; } }
    }

    /// <summary>The paragraphs that a range touches; the formatting set on them is not kept.</summary>
    public class Paragraphs : ParagraphFormat
    {
        private readonly List<Paragraph> list = new List<Paragraph>();

        internal Paragraphs(Document document, int start, int end)
        {
            string text = document.text.ToString();
            for (int i = 0, s = 0; i < text.Length; i++)
            {
                if (!Document.EndsParagraph(text[i])) continue;
                if (i >= start && s < Math.Max(end, start + 1)) list.Add(new Paragraph { Range = document.Range(s, i + 1) });
                s = i + 1;
            }
        }

        public int Count { get { return list.Count; } }
        public Paragraph this[int index] { get { return list[index - 1]; } }
        public Paragraph Last { get { return list[list.Count - 1]; } }
    }

    public class Find
    {
        private readonly Range range;

        internal Find(Range range)
        {
            this.range = range;
        }

        public bool Execute(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace, ref object MatchKashida, ref object MatchDiacritics,
            ref object MatchAlefHamza, ref object MatchControl)
        {
            // Only FindText and ReplaceWith count: every match in the range is replaced whatever
            // Replace, Wrap, MatchCase or MatchWildcards say; Word honours them, and with no
            // replacement it only finds the next match and moves the range there.
            return ReplaceAll((string)FindText, (string)ReplaceWith);
        }

        public bool ExecuteOld(ref object FindText, ref object MatchCase, ref object MatchWholeWord, ref object MatchWildcards,
            ref object MatchSoundsLike, ref object MatchAllWordForms, ref object Forward, ref object Wrap, ref object Format,
            ref object ReplaceWith, ref object Replace)
        {
            return ReplaceAll((string)FindText, (string)ReplaceWith);
        }

        /// <summary>Replaces every match inside the range; true when there was one.</summary>
        private bool ReplaceAll(string find, string replaceWith)
        {
            bool found = false;
            for (int at = range.Start; ; found = true)
            {
                int i = range.Document.text.ToString().IndexOf(find, at, StringComparison.Ordinal);
                if (i < 0 || i + find.Length > range.End) return found;
                range.Document.Replace(i, i + find.Length, replaceWith, null);
                at = i + replaceWith.Length;
            }
        }
    }

    public class Tables : List<Table>
    {
        private readonly Document document;

        internal Tables(Document document) : base(document.tables)
        {
            this.document = document;
        }

        public Table Add(Range range, int rows, int columns, ref object defaultTableBehavior, ref object autoFitBehavior)
        {
            return Add(range, rows, columns, defaultTableBehavior, autoFitBehavior);
        }

        /// <summary>The table takes the range's place; the document's final paragraph mark stays after it.</summary>
        public Table Add(Range range, int rows, int columns, object defaultTableBehavior, object autoFitBehavior)
        {
            // The table behaviour and auto-fit arguments are ignored; Word applies them to the new
            // table's borders and widths.
            int start = range.Start;
            string row = new string(Document.CellMark, columns) + Document.RowMark;
            string text = string.Concat(Enumerable.Repeat(row, rows));
            document.Replace(start, range.End == document.text.Length ? range.End - 1 : range.End, text, null);
            Table table = new Table(document.Range(start, start + text.Length), columns);
            document.tables.Add(table);
            return table;
        }
    }

    public class Table
    {
        private readonly Range range;

        internal Table(Range range, int columns)
        {
            this.range = range;
            Columns = new Columns(columns);
            Borders = new Borders();
        }

        public Columns Columns { get; private set; }
        public Borders Borders { get; private set; }
        public Application Application { get { return range.Document.Application; } }
        public Range Range { get { return range.Document.Range(range.Start, range.End); } }

        /// <summary>For each row, the start and the end-of-cell mark of each cell.</summary>
        private List<List<int[]>> Grid()
        {
            List<List<int[]>> rows = new List<List<int[]>> { new List<int[]>() };
            for (int i = range.Start, s = i; i < range.End; i++)
            {
                char c = range.Document.text[i];
                if (c == Document.CellMark) rows[rows.Count - 1].Add(new[] { s, i });
                if (c == Document.RowMark) rows.Add(new List<int[]>());
                if (c == Document.CellMark || c == Document.RowMark) s = i + 1;
            }
            rows.RemoveAt(rows.Count - 1);
            return rows;
        }

        public Cell Cell(int row, int column)
        {
            int[] cell = Grid()[row - 1][column - 1];
            return new Cell(this, row, column, range.Document.Range(cell[0], cell[1] + 1));
        }

        /// <summary>
        /// Cells of one row join into one, and the later cells of that row move left. Cells of one column
        /// join into the upper cell; the rows keep their cells.
        /// </summary>
        internal void Merge(int row1, int column1, int row2, int column2)
        {
            Document doc = range.Document;
            List<List<int[]>> grid = Grid();
            if (row1 == row2)
            {
                List<int[]> cells = grid[row1 - 1];
                for (int c = Math.Max(column1, column2) - 1; c >= Math.Min(column1, column2); c--)
                {
                    bool both = cells[c - 1][1] > cells[c - 1][0] && cells[c][1] > cells[c][0];
                    doc.Replace(cells[c - 1][1], cells[c - 1][1] + 1, both ? "\r" : "", null);
                }
                return;
            }
            int[] upper = grid[Math.Min(row1, row2) - 1][column1 - 1], lower = grid[Math.Max(row1, row2) - 1][column1 - 1];
            string moved = doc.text.ToString(lower[0], lower[1] - lower[0]);
            doc.Replace(lower[0], lower[1], "", null);
            if (moved != "") doc.Replace(upper[1], upper[1], (upper[1] > upper[0] ? "\r" : "") + moved, null);
        }

        /// <summary>Each row becomes one paragraph of tab-separated cells; returns the range of that text.</summary>
        public Range ConvertToText(ref object separator, ref object nestedTables)
        {
            // The separator is ignored and cells are always split by tabs; Word uses the separator
            // given.
            Document doc = range.Document;
            List<List<int[]>> grid = Grid();
            for (int r = grid.Count - 1; r >= 0; r--)
            {
                List<int[]> cells = grid[r];
                int last = cells[cells.Count - 1][1];
                doc.Replace(last, last + 2, "\r", null);
                for (int c = cells.Count - 2; c >= 0; c--) doc.Replace(cells[c][1], cells[c][1] + 1, "\t", null);
            }
            doc.tables.Remove(this);
            return Range;
        }
    }

    public class Cell
    {
        private readonly Table table;
        private readonly int row, column;

        internal Cell(Table table, int row, int column, Range range)
        {
            this.table = table;
            this.row = row;
            this.column = column;
            Range = range;
        }

        /// <summary>The cell's text with its end-of-cell mark.</summary>
        public Range Range { get; private set; }
        /// <summary>
        /// Padding and vertical alignment are only stored here; Word lays out the cell with them.
        /// </summary>
        public float LeftPadding { get; set; }
        public float RightPadding { get; set; }
        public WdCellVerticalAlignment VerticalAlignment { get; set; }

        public void Merge(Cell mergeTo)
        {
            table.Merge(row, column, mergeTo.row, mergeTo.column);
        }
    }

    public class Columns : List<Column>
    {
        internal Columns(int count) : base(Enumerable.Range(0, count).Select(i => new Column())) { }

        public new Column this[int index] { get { return base[index - 1]; } }
    }

    public class Column
    {
        /// <summary>
        /// Only stored; Word resizes the column.
        /// </summary>
        public float Width { get; set; }
    }

    public class Borders
    {
        public int Enable { get; set; }
    }

    public class InlineShapes : List<InlineShape>
    {
        /// <summary>
        /// Places an ActiveX control, such as an HTML option button, at the range; as in Word, it takes the place
        /// of the range's text when the range isn't collapsed. The control is kept here, with no mark in the text.
        /// </summary>
        public InlineShape AddOLEControl(ref object classType, ref object range)
        {
            Range at = (Range)range;
            if (at.End > at.Start) at.Text = "";
            // classType is ignored: every control made here holds an OptionButton, where Word
            // creates the class named.
            InlineShape shape = new InlineShape { OLEFormat = new OLEFormat() };
            Add(shape);
            return shape;
        }
    }

    public class InlineShape
    {
        public OLEFormat OLEFormat { get; internal set; }
    }

    public class OLEFormat
    {
        public object Object { get; } = new OptionButton();
    }

    /// <summary>The control that an HTML option button's class makes: its group name and its value.</summary>
    public class OptionButton
    {
        public string HTMLName { get; set; }
        public string Value { get; set; }
    }

    public class Shape
    {
        public TextFrame TextFrame { get; private set; }
    }

    public class TextFrame
    {
        public int HasText { get; private set; }
        public Range TextRange { get; private set; }
    }
}
