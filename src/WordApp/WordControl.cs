using System.Text;
using McBank.Common;
using Microsoft.Office.Interop.Word;

namespace McBank.WordApp
{
    public static class WordControl
    {
        public static float WordFontSize = 12;

        /// <summary>
        /// Writes stored content at the range: text, or UTF-8 bytes from a blob column. The range is
        /// left over only what was inserted.
        /// </summary>
        public static void ToWord(this Range range, object content)
        {
            byte[] bytes = content as byte[];
            string text = bytes != null ? Encoding.UTF8.GetString(bytes) : StringFunctions.AsString(content);
            range.Text = text;
            range.End = range.Start + text.Length;
        }
    }
}
