using System;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace McBank.Common
{
    /// <summary>The program's SQLite database. Values bind to the SQL as @0, @1, ...</summary>
    public static class DbConnect
    {
        public static SQLiteConnection Connection { get; private set; }

        /// <summary>Opens the database file, relative to the program's folder; a new file gets schema.sql.</summary>
        public static void Open(string file)
        {
            if (Connection != null) Connection.Dispose();
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file);
            bool isNew = !File.Exists(path);
            Connection = new SQLiteConnection("Data Source=" + path + ";BinaryGUID=False");
            Connection.Open();
            if (isNew) ExecSql(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql")));
        }

        public static DataTable Select(string sql, params object[] values)
        {
            return Select(sql, Connection, values);
        }

        public static DataTable Select(string sql, SQLiteConnection conn, params object[] values)
        {
            using (SQLiteCommand cmd = Bind(conn.CreateCommand(), sql, values))
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
            {
                DataTable dt = new DataTable();
                da.Fill(dt);
                return dt;
            }
        }

        public static int ExecSql(string sql, params object[] values)
        {
            using (SQLiteCommand cmd = Bind(Connection.CreateCommand(), sql, values))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>Runs sql on the caller's command, so a batch shares its transaction; returns the rows written.</summary>
        public static int BatchSave(SQLiteCommand cmd, string sql, params object[] values)
        {
            return Bind(cmd, sql, values).ExecuteNonQuery();
        }

        /// <summary>The column of the first row, or null when there is none.</summary>
        public static object ReadImage(string sql, string column, SQLiteConnection conn, params object[] values)
        {
            DataTable dt = Select(sql, conn, values);
            return dt.Rows.Count > 0 ? dt.Rows[0][column] : null;
        }

        private static SQLiteCommand Bind(SQLiteCommand cmd, string sql, object[] values)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@" + i, values[i]);
            return cmd;
        }
    }
}
