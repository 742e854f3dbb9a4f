using System.Data.SQLite;
using McBank.Common;

namespace McBank.TreeHelper
{
    public static class ToolTipProvider
    {
        /// <summary>The question bank's connection: the bank sits in the program's one database.</summary>
        public static SQLiteConnection conn { get { return DbConnect.Connection; } }
    }
}
