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
    }
}
