/*
 * Writes exam questions and question-info sheets into a Word document through Word interop, always
 * appending at the document's last paragraph, so output appears in the order the methods are
 * called. A single-choice question goes through s_PrintExamQuest (or S_PrintWeb for web forms): it
 * writes the numbered question text, works out an answer grid with AnswerLayout, builds the table,
 * and formats it with AnswerLayoutFormat. The table is then either kept or turned into tabbed
 * text. A group question (m_PrintExamQuest) writes the parent text, fills its child numbers with
 * ReplaceToken, and prints each child through the single-question path with consecutive numbers.
 * Shared helpers add paragraphs (NewLine), indent paragraphs (FormatParagraph) and replace text,
 * including inside text boxes. Layout, colors and indents come from the shared settings in
 * PublicVars and Config.
 */
using System;
using System.Data;
using System.Reflection;
using System.Windows.Forms.VisualStyles;
using McBank.TreeHelper;
using McBank.WordApp;
using McBank.Common;
using McBank.Question;
using Microsoft.Office.Interop.Word;
using Wd = Microsoft.Office.Interop.Word;
using PubFuncs = McBank.Common.PublicFunc;
using System.Windows.Forms;

namespace McBank.Print
{
      /// <summary>
      /// All members are static and keep no state of their own; each public method either forwards
      /// to a private twin or does the work itself, reading shared settings from PublicVars, Config
      /// and ToolTipProvider.conn.
      /// </summary>
      class PrintCommon
    {
        public static void PrintGroup(Wd.Document oDoc, Guid paper, string group)
        {
            printGroup(oDoc, paper, group);
        }
        /// <summary>
        /// The group content is fetched by paper ID and group number before the try, so only
        /// failures while writing into Word are caught here, and those are dropped silently,
        /// leaving the paragraph NewLine already added.
        /// </summary>
        private static void printGroup(Wd.Document oDoc, Guid paper, string group)
        {
            string s = "SELECT Content FROM SamplePaperGroup Where PaperID=@0 And GroupNo=@1";
            object content = DbConnect.ReadImage(s, "Content", ToolTipProvider.conn, paper, group);
            try
            {
                NewLine(oDoc);

                Range range = oDoc.Paragraphs.Last.Range;
                range.ToWord(content);
            }
            catch
            {
            }
        }
        public static float CutHead(Wd.Range range, string smarttag)
        {
            return cutHead(range, smarttag);
        }
        /// <summary>
        /// Returns a nonzero width only when the text is empty after the tag is removed and spaces
        /// are trimmed, or when reading it throws. Callers take nonzero as "no question body": the
        /// answers then go beside the number, and this width is reserved for the number column.
        /// Nonempty text gives 0.
        /// </summary>
        private static float cutHead(Wd.Range range, string smarttag)
        {
            try
            {
                string s = range.Text.Replace(smarttag, "").Trim();
                // The fixed 55 is used by callers as is, with no unit conversion, both as the
                // number column width and as width taken off the answer area.
                if (s == "") return 55; //cm
            }
            catch
            {
                return 55; //cm
            }
            return 0;
        }
        public static void S_PrintExamQuest(Wd.Document oDoc, DataRow quest,
            int questNo, bool answer, int printNbr)
        {
            s_PrintExamQuest(oDoc, quest, questNo, answer, printNbr);
        }
        
        /// <summary>
        /// Writes one single-choice question at the document end: the numbered question text, then
        /// either a one-line "Đáp án" note (SkipAnswersYN) or a grid of lettered options, marking
        /// the correct one when answer is true. printNbr picks the label style and whether options
        /// follow the a1..a5 order; m_PrintExamQuest calls this for each child.
        /// </summary>
        private static void s_PrintExamQuest(Wd.Document oDoc, DataRow quest,
                int questNo, bool answer, int printNbr)
        {
            float lIndent = oDoc.Application.CentimetersToPoints(PublicVars.AnswerLeftIndent);
            // The default label is prefix, number, colon and space. With prefix "Câu " and questNo
            // 3 it is "Câu 3: "; a questNo of 0 or less leaves the number out.
            string QuestNoText = PublicVars.CurPaperInfo.QuestNoPrefix + (questNo > 0 ? StringFunctions.AsString(questNo) : "") + ": ";
            // Non-child rows: printNbr 0 drops the label entirely, and printNbr 1 turns "Câu 3: "
            // into "Câu 3(AB12): " for a QuestionNbr of "ab12" (every colon is stripped before the
            // code is added). Remaining rows with questNo 0 or less get only the upper-cased
            // QuestionNbr; child rows with a positive questNo keep the default label.
            if (printNbr == 0 && StringFunctions.AsString(quest["ChildYN"]) != "True")
                QuestNoText = "";
            else if (printNbr == 1 && StringFunctions.AsString(quest["ChildYN"]) != "True")
            {
                QuestNoText = QuestNoText.Replace(":", "") + "(" + StringFunctions.UpperCase(StringFunctions.AsString(quest["QuestionNbr"])) + "): ";
            }
            else if (questNo <= 0)
            {
                QuestNoText = StringFunctions.UpperCase(StringFunctions.AsString(quest["QuestionNbr"])) + ": ";
            }

            Range range = oDoc.Paragraphs.Last.Range;
            // A nonempty last paragraph gets a fresh one, so the question never runs onto earlier
            // text.
            if (range.Text.Trim() != "")
            {
                NewLine(oDoc);
                range = oDoc.Paragraphs.Last.Range;
            }

            range.Paragraphs.SpaceBefore = PublicVars.SpaceBeforeSQuestion;
            range.ToWord(quest["Question"]);
            // After ToWord the range is stretched to the document end, so the formatting, tag
            // removal and CutHead that follow see everything just written.
            range.End = range.Document.Content.End;
            range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
            if (StringFunctions.AsString(quest["ChildYN"]) == "True")
            {
                // Child question text carries a "(<n>)" marker, n being its ChildOrderNo, which is
                // removed from the printed text.
                FindAndReplaceTextInDocument(range, "(<" + StringFunctions.AsString(quest["ChildOrderNo"]) + ">)", "");
            }

            float answerStart = 0;
            // answerStart stays 0 when SkipAnswersYN is set. Otherwise CutHead makes it nonzero
            // only for an empty question body, which moves the label into an extra first column of
            // the answer table.
            if (StringFunctions.AsString(quest["SkipAnswersYN"]) != "True")
            {
                if (StringFunctions.AsString(quest["ChildYN"]) == "True")
                    answerStart = CutHead(range, "(<" + StringFunctions.AsString(quest["ChildOrderNo"]) + ">)");
                else
                    answerStart = CutHead(range, " ");
            }
            
            // The paragraph break keeps the answers below a nonempty question. FormatParagraph
            // then leaves the first paragraph (the one with the label) flush and indents later
            // ones on their first line by AnswerLeftIndent.
            if (range.Text.Trim() != "")
            {
                range.InsertAfter("\r");
            }
            range.InsertBefore(QuestNoText);
            FormatParagraph(range, PublicVars.AnswerLeftIndent, 0);
            // Length - 1 leaves out the label's trailing space, so only "Câu 3:" gets the bold
            // label font and color.
            range.End = range.Start + QuestNoText.Length - 1;
            range.Select();
            if (PublicVars.QuestNoColor == "1")
                range.Font.Color = WdColor.wdColorBlue;
            range.Font.Size = WordControl.WordFontSize;
            range.Font.Italic = 0;
            range.Font.Underline = WdUnderline.wdUnderlineNone;
            range.Font.Bold = 1;
            range.Font.Name = "Times New Roman";
            
            
            // A missing or unreadable TheAnswer becomes 0, which equals no option position (they
            // start at 1), so no option is marked.
            int Ans = StringFunctions.ParseInt(quest["TheAnswer"],0);
            
            if (StringFunctions.AsString(quest["SkipAnswersYN"]) == "True")
            {
                if (answer)
                {
                    NewLine(oDoc);
                    range = oDoc.Paragraphs.Last.Range;
                    range.Text = "Đáp án: " + AnswerHelper.ChangeToABC(Ans);
                    // Narrows the range to one character, the one just before its last character;
                    // the color and double underline apply to that character only.
                    range.SetRange(range.End - 2, range.End - 1);
                    if (PublicVars.QuestNoColor == "1")
                        range.Font.Color = WdColor.wdColorRed;
                    range.Font.Underline = WdUnderline.wdUnderlineDouble;
                }
            }
            else
            {
                // Missing counts default to 0. AnswerLayout turns them into a grid whose width
                // excludes both the answer indent and any number column.
                int NoOfAns = StringFunctions.ParseInt(quest["NoOfAnswers"],0);
                int MaxAnsLen = StringFunctions.ParseInt(quest["MaxAnswerLen"],0);
                int rows = 1;
                int cols = NoOfAns;
                float colWidth=0;

                // lIndent was converted from centimetres to points above, while answerStart is
                // added without conversion.
                AnswerLayout(oDoc.PageSetup.PageWidth, oDoc.PageSetup.LeftMargin, oDoc.PageSetup.RightMargin, answerStart + lIndent,
                    MaxAnsLen, NoOfAns, ref cols, ref rows, ref colWidth);
                range = oDoc.Paragraphs.Last.Range;
                // With a number column the table is added over the current last paragraph, and the
                // label is written again into cell (1,1) below. Otherwise a nonempty last
                // paragraph gets a new one first, so the table starts on its own line.
                if (answerStart == 0 && range.Text.Trim() != "")
                {
                    NewLine(oDoc);
                    range = oDoc.Paragraphs.Last.Range;
                }
                range.Paragraphs[1].SpaceBefore = 0;
                Wd.Table table;
                object tableBehavior = null;
                object autoFit = Wd.WdAutoFitBehavior.wdAutoFitWindow;
                // When answerStart is nonzero, one extra column is added in front for the label,
                // and the answers shift right by off.
                if (answerStart == 0)
                {
                    table = range.Tables.Add(range.Paragraphs.Last.Range, rows, cols, ref tableBehavior,
                        ref autoFit);
                }
                else
                    table = range.Tables.Add(range.Paragraphs.Last.Range, rows, cols + 1, ref tableBehavior,
                        ref autoFit);
                // Answer columns get colWidth; the first column gets answerStart when that is
                // nonzero.
                AnswerLayoutFormat(table, colWidth, answerStart);

                Range aRange;
                int c = 1, cIndex = 1, off=0;
                if (answerStart > 0)
                {
                    aRange = table.Cell(1, 1).Range;
                    table.Cell(1, 1).LeftPadding = 0;
                    table.Cell(1, 1).RightPadding = 0;
                    table.Cell(1, 1).VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                    aRange.Text = QuestNoText;
                    aRange.Select();
                    if (PublicVars.QuestNoColor == "1")
                        aRange.Font.Color = WdColor.wdColorBlue;
                    aRange.Font.Size = WordControl.WordFontSize;
                    aRange.Font.Italic = 0;
                    aRange.Font.Underline = WdUnderline.wdUnderlineNone;
                    aRange.Font.Bold = 1;
                    off = 1;
                }
                int[] seq ;
                // A printNbr other than 0 shows answers in the order held in a1..a5, each naming
                // the Answer column for that position. Any exception while reading them falls back
                // to 1 to 5, and a value ParseInt cannot read becomes 0 instead of throwing.
                if (printNbr != 0)
                {
                    try
                    {
                        seq = new int[5] {StringFunctions.ParseInt(quest["a1"], 0), 
                            StringFunctions.ParseInt(quest["a2"], 0),
                            StringFunctions.ParseInt(quest["a3"], 0),
                            StringFunctions.ParseInt(quest["a4"], 0),
                            StringFunctions.ParseInt(quest["a5"], 0)};
                    }
                    catch
                    {
                        seq = new int[5] { 1, 2, 3, 4, 5 };
                    }
                }
                else
                    seq = new int[5] { 1, 2, 3, 4, 5 };
                // seq holds five positions, so NoOfAns must not exceed five.
                for (int i = 1; i <= NoOfAns; i++)
                {
                    // Answers fill the grid row by row. With cols 2, i = 3 lands at row 2 column 1
                    // and i = 4 at row 2 column 2; a multiple of cols is the last column of row i
                    // / cols.
                    if (i % cols == 0)
                    {
                        c = i / cols;
                        cIndex = cols;
                    }
                    else
                    {
                        c = i / cols + 1;
                        cIndex = i % cols;
                    }
                    table.Cell(c, cIndex + off).LeftPadding = 0;
                    table.Cell(c, cIndex + off).RightPadding = 0;
                    table.Cell(c, cIndex + off).VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                    aRange = table.Cell(c, cIndex + off).Range;
                    // Position i shows the text of Answer{seq[i-1]}. End-- steps back over the
                    // end-of-cell mark before the letter label is put in front.
                    aRange.ToWord(quest["Answer" + StringFunctions.AsString(seq[i-1])]);
                    aRange.End--;
                    aRange.InsertBefore(AnswerHelper.ChangeToABC(i) + ". ");
                    // Three characters cover a one-letter label such as "A. ", which alone gets
                    // the bold option font.
                    aRange.End = aRange.Start + 3;
                    aRange.Select();
                    aRange.Underline = WdUnderline.wdUnderlineNone;
                    if (PublicVars.QuestABColor == "1") 
                        aRange.Font.Color = WdColor.wdColorLightBlue;
                    aRange.Font.Bold = 1;
                    aRange.Font.Size = WordControl.WordFontSize;
                    // The correct answer is matched against the printed position i, not against
                    // the source column seq[i-1].
                    if (answer && i == Ans)
                    {
                        aRange.Underline = WdUnderline.wdUnderlineDouble;
                        aRange.Font.Color=WdColor.wdColorRed;
                    }
                }
                // The grid becomes tab-separated text unless the AnswerTable setting is "1". With
                // a number column it is converted regardless, so the label and the first row of
                // answers share one tabbed line.
                if (Config.ReadStrSetting("AnswerTable") != "1" || answerStart > 0)
                {
                    object fieldDel = Wd.WdTableFieldSeparator.wdSeparateByTabs;
                    object missing = null;
                    range = table.ConvertToText(ref fieldDel, ref missing);
                    if (answerStart > 0)
                        range.Paragraphs.SpaceBefore = PublicVars.SpaceBeforeSQuestion;
                }
                // If the table was converted, range is the converted text; if it was kept, range
                // still refers to the paragraph taken before the table was added.
                if (answerStart == 0)
                {
                    range.Paragraphs.FirstLineIndent = lIndent;
                }
            }
        }

        /// <summary>
        /// This is the web-form variant. It always labels with the prefix and questNo, puts each
        /// answer in its own row of a one-column table with an HTML option button in front, and
        /// never marks a correct answer. It does not open a new paragraph before the question, and
        /// NoOfAnswers and a1..a5 go through Convert.ToInt32, so none may be DBNull.
        /// </summary>
        public static void S_PrintWeb(Wd.Document oDoc, DataRow quest,
        int questNo)
        {
            float lIndent = oDoc.Application.CentimetersToPoints(PublicVars.AnswerLeftIndent);
            string QuestNoText = PublicVars.CurPaperInfo.QuestNoPrefix + StringFunctions.AsString(questNo) + ": ";
            
            Range range = oDoc.Paragraphs.Last.Range;
            range.Paragraphs.SpaceBefore = PublicVars.SpaceBeforeSQuestion;
            range.ToWord(quest["Question"]);
            range.End = range.Document.Content.End;
            range.Paragraphs.Alignment = WdParagraphAlignment.wdAlignParagraphJustify;
            if (StringFunctions.AsString(quest["ChildYN"]) == "True")
            {
                FindAndReplaceTextInDocument(range, "(<" + StringFunctions.AsString(quest["ChildOrderNo"]) + ">)", "");
            }

            // nLine is true only for an empty question body; NewLine then puts the options on a
            // fresh paragraph instead of the label's.
            Boolean nLine=false;
            if (StringFunctions.AsString(quest["SkipAnswersYN"]) != "True")
            {
                if (StringFunctions.AsString(quest["ChildYN"]) == "True")
                    nLine = CutHead(range, "(<" + StringFunctions.AsString(quest["ChildOrderNo"]) + ">)")>0;
                else
                    nLine = CutHead(range, " ")>0;
            }
            
            if (range.Text.Trim() != "")
            {
                range.InsertAfter("\r");
            }
            range.InsertBefore(QuestNoText);
            FormatParagraph(range, PublicVars.AnswerLeftIndent, 0);
            range.End = range.Start + QuestNoText.Length - 1;
            range.Select();
            if (PublicVars.QuestNoColor == "1")
                range.Font.Color = WdColor.wdColorBlue;
            range.Font.Size = WordControl.WordFontSize;
            range.Font.Italic = 0;
            range.Font.Underline = WdUnderline.wdUnderlineNone;
            range.Font.Bold = 1;
            range.Font.Name = "Times New Roman";
            
            int NoOfAns = Convert.ToInt32(quest["NoOfAnswers"]);
            if(nLine) NewLine(oDoc);
            range = oDoc.Paragraphs.Last.Range;
            range.Paragraphs[1].SpaceBefore = 0;
            Wd.Table table;
            object missing = null;
            // One row per answer keeps each option button on its own line.
            int rows = NoOfAns;
            int cols = 1;
            table = range.Tables.Add(range.Paragraphs.Last.Range, rows, cols, missing,
                Wd.WdAutoFitBehavior.wdAutoFitContent);

            Range aRange;
            
            int[] seq = new int[5] { Convert.ToInt32(quest["a1"]), 
                                Convert.ToInt32(quest["a2"]),
                                Convert.ToInt32(quest["a3"]),
                                Convert.ToInt32(quest["a4"]),
                                Convert.ToInt32(quest["a5"])};
            // This is the ProgID of Word's HTML option-button control, added in front of each
            // answer.
            object oClassType = "Forms.HTML:Option.1";

            object pasteRange=null;
            for (int i = 1; i <= NoOfAns; i++)
            {
                table.Cell(i, 1).LeftPadding = 0;
                table.Cell(i, 1).RightPadding = 0;
                table.Cell(i, 1).VerticalAlignment = WdCellVerticalAlignment.wdCellAlignVerticalCenter;
                aRange = table.Cell(i, 1).Range;
                // Collapsing the cell range to its start inserts the answer and the label before
                // the end-of-cell mark; with SkipAnswersYN only the letter label is written.
                aRange.End = aRange.Start;
                if (StringFunctions.AsString(quest["SkipAnswersYN"]) != "True")
                {
                    aRange.ToWord(quest["Answer" + StringFunctions.AsString(seq[i - 1])]);
                }
                
                aRange.InsertBefore(AnswerHelper.ChangeToABC(i) + ". ");
                aRange.End = aRange.Start + 3;
                aRange.Select();
                aRange.Underline = WdUnderline.wdUnderlineNone;
                if (PublicVars.QuestABColor == "1") 
                        aRange.Font.Color = WdColor.wdColorLightBlue;
                aRange.Font.Bold = 1;
                aRange.Font.Size = WordControl.WordFontSize;
                
                // The range is re-read and collapsed to the start of the cell, so the control goes in
                // front of the answer instead of taking the place of its text.
                aRange = table.Cell(i, 1).Range;
                aRange.End = aRange.Start;
                pasteRange = aRange;
                InlineShape iLine;
                iLine = aRange.InlineShapes.AddOLEControl(ref oClassType, ref pasteRange);
                object oOption = iLine.OLEFormat.Object;
                // All options of one question share the HTML name "Q{questNo}_{orderno}" (questNo
                // 4 and orderno 2 give "Q4_2"), which groups them as one radio set. Each option's
                // value is its printed position i.
                oOption.GetType().InvokeMember("HTMLName", BindingFlags.SetProperty, null,
                    oOption, new object[] { "Q" + StringFunctions.AsString(questNo) + "_" + StringFunctions.AsString(quest["orderno"]) });
                oOption.GetType().InvokeMember("Value", BindingFlags.SetProperty, null,
                    oOption, new object[] { StringFunctions.AsString(i) });
            }
            // As in the printed form, the table is kept only when AnswerTable is "1"; otherwise
            // range becomes the converted text.
            if (Config.ReadStrSetting("AnswerTable") != "1" )
            {
                object fieldDel = Wd.WdTableFieldSeparator.wdSeparateByTabs;
                missing = null;
                range = table.ConvertToText(ref fieldDel, ref missing);
            }
                range.Paragraphs.FirstLineIndent = lIndent;
            
        }

        public static void ReplaceToken(Wd.Range range, int start, int count)
        {
            replaceToken(range, start, count);
        }
        /// <summary>
        /// Fills numbering tokens in a group question's text: "[&lt;i&gt;]" becomes the i-th
        /// child's number, "{&lt;1&gt;}" the first and "{&lt;count&gt;}" the last. With start 7 and
        /// count 3: [&lt;1&gt;]→7, [&lt;2&gt;]→8, [&lt;3&gt;]→9, {&lt;1&gt;}→7, {&lt;3&gt;}→9. With
        /// count 0 the loop does nothing and "{&lt;0&gt;}" becomes start − 1.
        /// </summary>
        private static void replaceToken(Wd.Range range, int start, int count)
        {
            string s1, s2;
            for (int i = 1; i <= count; i++)
            {
                s1 = "[<" + StringFunctions.AsString(i) + ">]";
                s2 = StringFunctions.AsString(start + i - 1);
                FindAndReplaceTextInDocument(range, s1, s2);
            }
            s1 = "{<1>}";
            s2 = StringFunctions.AsString(start);
            FindAndReplaceTextInDocument(range, s1, s2);
            s1 = "{<" + StringFunctions.AsString(count) + ">}";
            s2 = StringFunctions.AsString(start + count - 1);
            FindAndReplaceTextInDocument(range, s1, s2);
        }
        public static void M_PrintExamQuest(Wd.Document oDoc, DataRow quest,
            int questNo, bool answer, int printNbr)
        {
            m_PrintExamQuest(oDoc, quest, questNo, answer, printNbr, false);
        }
        public static void M_PrintForWeb(Wd.Document oDoc, DataRow quest,
            int questNo)
        {
            m_PrintExamQuest(oDoc, quest, questNo, false, 0, true);
        }
        /// <summary>
        /// Prints a group question: an optional title, the parent text with child numbers filled
        /// in, then each child through S_PrintExamQuest or S_PrintWeb. forWeb is true only from
        /// M_PrintForWeb, which also passes printNbr 0 and answer false.
        /// </summary>
        private static void m_PrintExamQuest(Wd.Document oDoc, DataRow quest,
            int questNo, bool answer, int printNbr, Boolean forWeb)
        {
            NewLine(oDoc);
            //title
            Range range = oDoc.Paragraphs.Last.Range;
            // printNbr 1 adds a blue bold title of the upper-cased QuestionNbr followed by the
            // child count in brackets, such as "AB12[3]".
            if (printNbr==1)
            {
                range.Select();
                range.Font.Color = WdColor.wdColorBlue;
                range.Font.Bold = 1;
                range.Text = StringFunctions.UpperCase(StringFunctions.AsString(quest["QuestionNbr"]))
                    + "[" + StringFunctions.AsString(quest["NoOfChildren"]) + "]";
                NewLine(oDoc);
            }
            //manager question
            range = oDoc.Paragraphs.Last.Range;
            range.ToWord(quest["Question"]);
            FormatParagraph(range, PublicVars.AnswerLeftIndent, 0);
            range.Paragraphs.Alignment = Wd.WdParagraphAlignment.wdAlignParagraphJustify;
            //replace token in question
            if (questNo > 0)
            {
                // Children are numbered questNo, questNo + 1 and so on, matching the child loop
                // below; NoOfChildren must convert to int here.
                ReplaceToken(range, questNo, Convert.ToInt32(quest["NoOfChildren"]));
            }

            DataTable childs;
            Guid id = Guid.Empty;
            // A PaperID that is missing, DBNull or not a Guid makes the cast throw, which leaves
            // id empty.
            try
            {
                id = (Guid)quest["PaperID"];
            }
            catch { }
            // Web output, or numbered printing of a question with a paper ID, reads the children
            // as stored for that paper from the table named by EPrintPaperContent, ordered by
            // OrderNo. Otherwise they come straight from Question in ChildOrderNo order, narrowed
            // by SubjectID only when a paper ID was found.
            if (forWeb || (printNbr!=0 && id!=Guid.Empty)) 
            {
                childs = DbConnect.Select("SELECT * FROM " + PublicVars.EPrintPaperContent + " WHERE QuestionID in (Select QuestionID From Question Where ParentID=@1) And PaperID=@2 ORDER BY OrderNo ASC",
                    PublicVars.CurPaperInfo.ID, quest["QuestionID"], id);
            }
            else
            {
                string s = "";
                if (id != Guid.Empty) s = " And SubjectID=@1";
                childs = DbConnect.Select("Select * From Question Where ParentID=@0 " + s
                +" Order By ChildOrderNo", ToolTipProvider.conn, quest["QuestionID"], quest["SubjectID"]);
            }
            NewLine(oDoc);
            for (int j = 0; j < childs.Rows.Count; j++)
            {
                // questNo 0 leaves every child unnumbered; otherwise child j gets questNo + j, so
                // 7, 8, 9 for three children starting at 7.
                int qNo = questNo == 0 ? 0 : questNo + j;
                if(!forWeb)
                    S_PrintExamQuest(oDoc, childs.Rows[j],
                        qNo, answer, printNbr);
                else
                    S_PrintWeb(oDoc, childs.Rows[j],
                        qNo);

                // Children printed without answer options get an extra blank paragraph after them.
                if (StringFunctions.AsString(childs.Rows[j]["SkipAnswersYN"]) == "True")
                {
                    NewLine(oDoc);
                }
            }
        }
        public static void FormatParagraph(Wd.Range range, float firstLine, float body)
        {
            formatParagraph(range, firstLine, body);
        }
        /// <summary>
        /// Indents are given in centimetres and converted to points. The first paragraph gets body
        /// as its first-line indent and no left indent; each later one gets firstLine as its
        /// first-line indent and body as its left indent.
        /// </summary>
        private static void formatParagraph(Wd.Range range, float firstLine, float body)
        {
            for (int i = 1; i <= range.Paragraphs.Count; i++)
            {
                if (i != 1)
                {
                    range.Paragraphs[i].Format.FirstLineIndent = range.Document.Application.CentimetersToPoints(firstLine);
                    range.Paragraphs[i].Format.LeftIndent = range.Document.Application.CentimetersToPoints(body);
                }
                else
                {
                    range.Paragraphs[i].Format.FirstLineIndent = range.Document.Application.CentimetersToPoints(body);
                    range.Paragraphs[i].Format.LeftIndent = 0;
                }
            }
        }
        public static Wd.Table GetAnswerLayout(Wd.Document oDoc, int NoOfAns, int MaxAnsLen, float Col1Width)
        {
            return getAnswerLayout(oDoc, NoOfAns, MaxAnsLen, Col1Width);
        }
        /// <summary>
        /// Builds the table through the three-argument overload, then sets the first column to
        /// Col1Width in points, unconverted, when it is positive.
        /// </summary>
        private static Wd.Table getAnswerLayout(Wd.Document oDoc, int NoOfAns, int MaxAnsLen, float Col1Width)
        {
            Wd.Table table= GetAnswerLayout(oDoc, NoOfAns, MaxAnsLen);
            if (Col1Width > 0)
                table.Columns[1].Width = Col1Width;
            return table;
        }
        public static Wd.Table GetAnswerLayout(Wd.Document oDoc, int NoOfAns, int MaxAnsLen)
        {
            return getAnswerLayout(oDoc, NoOfAns, MaxAnsLen);
        }
        /// <summary>
        /// Adds a borderless, fixed-width table at the document end, sized with the same rule as
        /// answerLayout but over the full print width with no indent, all columns equally wide.
        /// </summary>
        private static Wd.Table getAnswerLayout(Wd.Document oDoc, int NoOfAns, int MaxAnsLen)
        {
            NewLine(oDoc);
            double printAreaWidth = oDoc.PageSetup.PageWidth - oDoc.PageSetup.LeftMargin - oDoc.PageSetup.RightMargin;
            object charW = Wd.WdCharacterWidth.wdWidthFullWidth;
            // MaxAnsLen of 0 divides to infinity, whose integer cast is negative, so any count
            // below one is taken as one column.
            int col = (int)Math.Floor(printAreaWidth / MaxAnsLen);
            if (col <= 0) col = 1;
            int rows = 1;
            if (col > NoOfAns)
                col = NoOfAns;
            else
            {
                // This is the same row rule as answerLayout, including turning four answers in
                // three columns into a 2 by 2 grid.
                rows = NoOfAns / col + NoOfAns % col;
                if (col == 3 && NoOfAns == 4)
                {
                    col = 2;
                    rows = 2;
                }
            }
            double colWidth = (printAreaWidth ) / col;
            Range range = oDoc.Paragraphs.Last.Range;
            object defaultTableBehavior = Wd.WdDefaultTableBehavior.wdWord9TableBehavior;
            object autoFitBehavior = Wd.WdAutoFitBehavior.wdAutoFitFixed;
            Wd.Table table = oDoc.Tables.Add(range, rows, col, ref defaultTableBehavior, ref autoFitBehavior);

            table.Borders.Enable = 0;
            foreach (Column c in table.Columns)
            {
                c.Width = Convert.ToSingle(colWidth);
            }
            return table;
        }
        public static void AnswerLayout(
            float pWidth,
            float left, float right, float lIndent, int maxlen, int NoOfAns, ref int cols, ref int rows, ref float colWidth)
        {
            answerLayout(pWidth, left, right, lIndent, maxlen, NoOfAns, ref cols, ref rows, ref colWidth);
        }
        /// <summary>
        /// Example: a page 595 wide with margins of 72 each and lIndent 30 leaves 421; maxlen 100
        /// gives 4 columns; 4 answers fit, so rows = 4/4 + 0 = 1 and colWidth = 105.25.
        /// </summary>
        private static void answerLayout(
        float pWidth,
        float left, float right, float lIndent, int maxlen, int NoOfAns, ref int cols, ref int rows, ref float colWidth)
        {
            
            float printAreaWidth = pWidth - left - right - lIndent;
            cols = (int)Math.Floor(printAreaWidth / maxlen);
            // Fewer than one column, for example 421 wide with maxlen 500 (floor of 0.84 is 0), is
            // raised to one, which puts every answer on its own row.
            if (cols <= 0) cols = 1;
            rows = 1;
            // When more columns fit than there are answers, they all go on one row, one column
            // each.
            if (cols > NoOfAns)
                cols = NoOfAns;
            else
            {
                // Rows are quotient plus remainder, so 5 answers in 2 columns give 2 + 1 = 3 rows.
                // Four answers in three columns would give 2 rows with only one cell used in the
                // second, so that case becomes 2 by 2.
                rows = NoOfAns / cols + NoOfAns % cols;
                if (cols == 3 && NoOfAns == 4)
                {
                    cols = 2;
                    rows = 2;
                }
            }
            // The print area, already reduced by the indent and any number column, is shared
            // equally among the columns.
            colWidth = printAreaWidth / cols;
        }
        public static void AnswerLayoutFormat(Wd.Table oTable, float colWidth, float col1Width)
        {
            answerLayoutFormat(oTable, colWidth, col1Width);
        }
        /// <summary>
        /// With a number column, column 1 gets col1Width and the rest get colWidth. Without one,
        /// the first column also gets the answer indent added; since answerLayout took that indent
        /// off the print width, the table spans the full width again and the first column absorbs
        /// the indent.
        /// </summary>
        private static void answerLayoutFormat(Wd.Table oTable, float colWidth, float col1Width)
        {
            oTable.Borders.Enable = 0;
            int start = 1;
            if (col1Width > 0)
            {
                oTable.Columns[1].Width = col1Width;
                start = 2;
            }
            for (int i=start;i<=oTable.Columns.Count;i++)
                oTable.Columns[i].Width = colWidth;
            if (col1Width <= 0)
            {
                oTable.Columns[1].Width += oTable.Application.CentimetersToPoints(PublicVars.AnswerLeftIndent);
            }
        }
        
        /// <summary>
        /// Writes label s1 in column start and value s2 in column start + 1; a value of "0" leaves
        /// the value cell empty. The bold font is applied to the value cell either way.
        /// </summary>
        private static void WriteCell(int row, Wd.Table table, string s1, string s2, 
            Wd.Font font, int start)
        {
            table.Cell(row, start).Range.Text = s1;
            if (s2 != "0")
                table.Cell(row, start + 1).Range.Text = s2;
            table.Cell(row, start+1).Range.Font = font;
        }
        public static void S_PrintQuestionInfo(Wd.Document oDoc, Guid questId)
        {

            DataTable d = DbConnect.Select("Select * From vQuestionInfo Where QuestionID=@0",
                        ToolTipProvider.conn, questId);
            // Nothing is written when vQuestionInfo has no row for the ID.
            if (d.Rows.Count > 0)
            {
                DataRow r = d.Rows[0];
                // i is the current row. The extra increments leave rows 2 and 6 empty, and rows
                // 11, 13 and 14 each hold two pairs (columns 1–2 and 3–4), so the last statistic
                // lands on row 20, the table's final row.
                int i = 1;
                Range range = oDoc.Paragraphs.Last.Range;
                Wd.Font font = new Wd.Font();
                font.Name = "Times New Roman"; font.Size = 12; font.Bold = 1;
                object defaultTableBehavior = Wd.WdDefaultTableBehavior.wdWord9TableBehavior;
                object autoFitBehavior = Wd.WdAutoFitBehavior.wdAutoFitWindow;
                Wd.Table table = oDoc.Tables.Add(range, 20, 4, ref defaultTableBehavior, ref autoFitBehavior);
                table.Borders.Enable = 0;
                table.Columns[1].Width = oDoc.Application.CentimetersToPoints(6);
                table.Columns[2].Width = oDoc.Application.CentimetersToPoints(3);
                table.Columns[3].Width = oDoc.Application.CentimetersToPoints(4);
                table.Columns[4].Width = oDoc.Application.CentimetersToPoints(4.5f);
                
                WriteCell(i++, table, "Mã câu hỏi", StringFunctions.UpperCase(StringFunctions.AsString(r["QuestionNbr"])), font, 1);
                i++;
                WriteCell(i++, table, "Môn thi", StringFunctions.AsString(r["SubjDescr"]), font, 1);
                WriteCell(i++, table, "Chuyên môn", "", font, 1);
                string cellText;
                // f_phanban "1" and "2" map to their own labels; any other value, including empty,
                // prints "(Chung)".
                if (StringFunctions.AsString(r["f_phanban"]) == "1") cellText = "Phân ban";
                else if (StringFunctions.AsString(r["f_phanban"]) == "2") cellText = "Không phân ban";
                else cellText = "(Chung)";
                WriteCell(i++, table, "Phân ban", cellText, font, 1);
                i++;
            
                WriteCell(i++, table, "Loại hình tư duy", "", font, 1);
                table.Cell(i, 1).Range.Text = "Đáp án";
                // A letter is shown only when TheAnswer is present and above 0.
                if (r["TheAnswer"] != DBNull.Value && Convert.ToInt32(r["TheAnswer"]) > 0)
                    cellText = AnswerHelper.ChangeToABC(r["TheAnswer"]);
                else 
                    cellText = "";
                WriteCell(i++, table, "Đáp án", cellText, font, 1);
                WriteCell(i++, table, "Người nhập", StringFunctions.AsString(r["AuthorName"]), font, 1);
                WriteCell(i++, table, "Ngày nhập", PubFuncs.DateToStr(r["InputDate"]), font, 1);
                WriteCell(i, table, "Ngày duyệt", PubFuncs.DateToStr(r["ApprovedDate"]), font, 1);
                // The second call on the same row uses start 3, which puts its pair in columns 3
                // and 4.
                WriteCell(i++, table, "Người duyệt", StringFunctions.AsString(r["ApprovedBy"]), font, 3);
                WriteCell(i++, table, "Ngày khóa", PubFuncs.DateToStr(r["LockedDate"]), font, 1);
                WriteCell(i, table, "Ngày sửa đổi", PubFuncs.DateToStr(r["LUpdateDate"]), font, 1);
                WriteCell(i++, table, "Người sửa", StringFunctions.AsString(r["LUpdateName"]), font, 3);
                WriteCell(i, table, "Ngày loại bỏ", PubFuncs.DateToStr(r["ActiveSetDate"]), font, 1);
                WriteCell(i++, table, "Người loại bỏ", StringFunctions.AsString(r["ActiveSetBy"]), font, 3);

                cellText = "";
                // Answers flagged in their SwapYN columns build a list with a leading comma, such
                // as ",A,C", which Substring(1) trims to "A,C". Any exception, such as a DBNull
                // NoOfAnswers, stops the scan and keeps the letters collected so far.
                try
                {
                    for (int x = Convert.ToInt32(r["NoOfAnswers"]), j= 1; j <= x; j++)
                    {
                        if (StringFunctions.AsString(r["Answer" + StringFunctions.AsString(j) + "SwapYN"]) == "True")
                            cellText = cellText + "," + AnswerHelper.ChangeToABC(j);
                    }
                }
                catch
                {
                }
                if (cellText != "") cellText = cellText.Substring(1);
                WriteCell(i++, table, "Hoán vị", cellText, font, 1);
                WriteCell(i++, table, "Độ khó chủ quan", StringFunctions.AsString(r["DiffLvlSubjective"]), font, 1);
                WriteCell(i++, table, "Độ phân biệt chủ quan", StringFunctions.AsString(r["DistincLvlSubjective"]), font, 1);
                WriteCell(i++, table, "Độ khó thống kê", StringFunctions.AsString(r["DiffLvlAvgStat"]), font, 1);
                WriteCell(i++, table, "Số mẫu thống kê", StringFunctions.AsString(r["TotalStatSample"]), font, 1);
                WriteCell(i++, table, "Độ phân biệt thống kê", StringFunctions.AsString(r["DistincLvlAvgStat"]), font, 1);
                // After the first merge in a row, the old fourth cell becomes cell 3, so the
                // second merge pulls it in too: columns 2 to 4 of rows 3 to 6 become one wide
                // value cell.
                table.Cell(3, 3).Merge(table.Cell(3, 2));
                table.Cell(3, 3).Merge(table.Cell(3, 2));
                table.Cell(4, 3).Merge(table.Cell(4, 2));
                table.Cell(4, 3).Merge(table.Cell(4, 2));
                table.Cell(5, 3).Merge(table.Cell(5, 2));
                table.Cell(5, 3).Merge(table.Cell(5, 2));
                table.Cell(6, 3).Merge(table.Cell(6, 2));
                table.Cell(6, 3).Merge(table.Cell(6, 2));
                
            }
        }
        /// <summary>
        /// Prints the parent's info sheet, then a bordered table with two header rows and one row
        /// per child taken from Question by ParentID.
        /// </summary>
        public static void M_PrintQuestionInfo(Wd.Document oDoc, Guid questId)
        {
            S_PrintQuestionInfo(oDoc, questId);
            DataTable childs = DbConnect.Select("Select * From Question Where ParentID=@0 Order by ChildOrderNo",
                ToolTipProvider.conn, questId);
            Wd.Font font = new Wd.Font();
            font.Name = "Times New Roman"; font.Size = 12; font.Bold = 1;
            
            NewLine(oDoc);
            Range range = oDoc.Paragraphs.Last.Range;
            range.Text = "Thuộc tính câu hỏi con";
            range.Font.Bold = 1;

            NewLine(oDoc);
            range = oDoc.Paragraphs.Last.Range;
            object defaultTableBehavior = Wd.WdDefaultTableBehavior.wdWord9TableBehavior;
            object autoFitBehavior = Wd.WdAutoFitBehavior.wdAutoFitWindow;
            Wd.Table table = oDoc.Tables.Add(range, childs.Rows.Count + 2, 7, ref defaultTableBehavior, ref autoFitBehavior);
            table.Borders.Enable = 1;
            table.Columns[1].Width = oDoc.Application.CentimetersToPoints(1.5f);
            table.Columns[3].Width = oDoc.Application.CentimetersToPoints(2.5f);
            table.Columns[4].Width = oDoc.Application.CentimetersToPoints(2.5f);
            table.Columns[5].Width = oDoc.Application.CentimetersToPoints(2.5f);
            table.Columns[6].Width = oDoc.Application.CentimetersToPoints(2.5f);
            table.Columns[7].Width = oDoc.Application.CentimetersToPoints(2.5f);
            table.Cell(1, 1).Range.Text = "Câu";
            table.Cell(1, 2).Range.Text = "Đáp án";
            table.Cell(1, 3).Range.Text = "Cho hoán vị";
            table.Cell(1, 4).Range.Text = "Độ khó";
            table.Cell(1, 6).Range.Text = "Độ phân biệt";
            table.Range.ParagraphFormat.Alignment = Wd.WdParagraphAlignment.wdAlignParagraphCenter;
            // After the first merge, row 1's old sixth cell becomes its fifth, so the second call
            // joins the two "Độ phân biệt" columns. Columns 1 to 3 are then merged down over both
            // header rows.
            table.Cell(1, 4).Merge(table.Cell(1, 5));
            table.Cell(1, 5).Merge(table.Cell(1, 6));
            table.Cell(1, 1).Merge(table.Cell(2, 1));
            table.Cell(1, 2).Merge(table.Cell(2, 2));
            table.Cell(1, 3).Merge(table.Cell(2, 3));
            table.Cell(2, 4).Range.Text = "Chủ quan";
            table.Cell(2, 6).Range.Text = "Chủ quan";
            table.Cell(2, 5).Range.Text = "Khách quan";
            table.Cell(2, 7).Range.Text = "Khách quan";
            int orderNo;
            // Each child goes to row ChildOrderNo + 2, so order numbers must run from 1 to the
            // child count: a duplicate overwrites a row and a gap leaves one blank. An answer of
            // "0" leaves the answer cell empty.
            foreach (DataRow r in childs.Rows)
            {
                orderNo = Convert.ToInt32(r["ChildOrderNo"]);
                table.Cell(orderNo + 2 , 1).Range.Text = StringFunctions.AsString(orderNo);
                if(StringFunctions.AsString(r["TheAnswer"]) != "0")
                    table.Cell(orderNo + 2, 2).Range.Text = AnswerHelper.ChangeToABC(Convert.ToInt32(r["TheAnswer"]));
                if (StringFunctions.AsString(r["ChildSwapYN"]) == "True")
                {
                    table.Cell(orderNo + 2, 3).Range.Text = "x";
                }
                table.Cell(orderNo + 2, 4).Range.Text = StringFunctions.AsString(r["DiffLvlSubjective"]);
                table.Cell(orderNo + 2, 5).Range.Text = StringFunctions.AsString(r["DiffLvlAvgStat"]);
                table.Cell(orderNo + 2, 6).Range.Text = StringFunctions.AsString(r["DistincLvlSubjective"]);
                table.Cell(orderNo + 2, 7).Range.Text = StringFunctions.AsString(r["DistincLvlAvgStat"]);
            }
        }
        public static void NewLine(Wd.Document oDoc, int SpaceSize)
        {
            newLine(oDoc, SpaceSize);
        }
        /// <summary>
        /// The page break goes in after the end of the last paragraph, so later output starts on a
        /// new page.
        /// </summary>
        public static void NewPage(Wd.Document oDoc)
        {
            Range range = oDoc.Paragraphs.Last.Range;
            object direction = Wd.WdCollapseDirection.wdCollapseEnd;
            range.Collapse(ref direction);
            object breakType = Wd.WdBreakType.wdPageBreak;
            range.InsertBreak(ref breakType);
        }
        /// <summary>
        /// Collapsing to the end appends the new empty paragraph after all content, making it the
        /// last paragraph that the print methods fetch next. A SpaceSize above 0 sets the font size
        /// of the first paragraph in the range after the insert; 0 leaves sizes alone.
        /// </summary>
        private static void newLine(Wd.Document oDoc, int SpaceSize)
        {
            Range range = oDoc.Paragraphs.Last.Range;
            object direction = Wd.WdCollapseDirection.wdCollapseEnd;
            range.Collapse(ref direction);
            range.InsertParagraphAfter();
            
            if (SpaceSize > 0)
            {
                range = range.Paragraphs[1].Range;
                range.Font.Size = SpaceSize;
            }
        }
        public static void NewLine(Wd.Document oDoc)
        {
            NewLine(oDoc, 0);
        }

        public static void FindAndReplaceTextInDocument(Range range, string textFind, string textReplace)
        {
            findAndReplaceTextInDocument(range, textFind, textReplace);
        }
        /// <summary>
        /// Replaces every occurrence within range using ReplaceAll with wrap set to continue. If
        /// Execute throws, ExecuteOld is tried with the leading arguments; if that also fails, the
        /// stack trace is shown and text boxes are left untouched. After that, every shape in the
        /// whole document with text in its frame gets the same replacement, not only shapes inside
        /// range.
        /// </summary>
        private static void findAndReplaceTextInDocument(Range range, string textFind, string textReplace)
        {
            object objFind = textFind;
            object objReplace = textReplace;
            object wrap = Wd.WdFindWrap.wdFindContinue;
            object wdReplaceAll = Wd.WdReplace.wdReplaceAll;
			object forward = true;
            object dummy = false;
            try
            {
                range.Find.Execute(ref objFind, ref dummy, ref dummy, ref dummy, ref dummy, ref dummy,
                    ref forward, ref wrap, ref dummy, ref objReplace, ref wdReplaceAll, ref dummy, ref dummy, ref dummy, ref dummy);
            }
            catch
            {
                try
                {
                    range.Find.ExecuteOld(ref objFind, ref dummy, ref dummy, ref dummy, ref dummy, ref dummy,
                      ref forward, ref wrap, ref dummy, ref objReplace, ref wdReplaceAll);
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.StackTrace);
                    return;
                }
            }
            Range tr;
            foreach (Shape s in range.Document.Shapes)
            {
                if (s.TextFrame.HasText > 0)
                {
                    tr = s.TextFrame.TextRange;
                    try
                    {
                        tr.Find.Execute(ref objFind, ref dummy, ref dummy, ref dummy, ref dummy, ref dummy,
                       ref forward, ref wrap, ref dummy, ref objReplace, ref wdReplaceAll, ref dummy, ref dummy, ref dummy, ref dummy);
                    }
                    catch
                    {
                        tr.Find.ExecuteOld(ref objFind, ref dummy, ref dummy, ref dummy, ref dummy, ref dummy,
                      ref forward, ref wrap, ref dummy, ref objReplace, ref wdReplaceAll);
                    }
                }
            }
            
            
        }
    }
}
