using McBank.Common;

namespace McBank.Question
{
    public static class AnswerHelper
    {
        /// <summary>The letter of an answer's position: 1 gives "A", up to 5 for "E"; "" for any other value.</summary>
        public static string ChangeToABC(object position)
        {
            int i = StringFunctions.ParseInt(position, 0);
            return i >= 1 && i <= 5 ? "ABCDE".Substring(i - 1, 1) : "";
        }
    }
}
