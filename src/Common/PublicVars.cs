using System;

namespace McBank.Common
{
    /// <summary>A subject (paper) as the program works on it.</summary>
    public class PaperInfo
    {
        public string Nbr = "";
        public Guid ID;
        public int QuestCount;
        /// <summary>True when the subject is a group whose child subjects hold the questions.</summary>
        public bool IsGroup;
        public string QuestNoPrefix = "Câu ";
    }

    public static class PublicVars
    {
        /// <summary>The subject being worked on.</summary>
        public static PaperInfo CurPaperInfo = new PaperInfo();
        /// <summary>The group of the current subject, or the subject itself when it has none.</summary>
        public static PaperInfo CurSubjectGroup = new PaperInfo();

        /// <summary>Printing: the answers' indent in cm, the space before a question in points, and "1" to colour
        /// the question numbers and the answer letters.</summary>
        public static float AnswerLeftIndent = 0.5f;
        public static float SpaceBeforeSQuestion = 6;
        public static string QuestNoColor = "1";
        public static string QuestABColor = "1";
        /// <summary>The view of a paper's content: one row a question, with the question's columns.</summary>
        public static string EPrintPaperContent = "vSamplePaperContent";
    }
}
