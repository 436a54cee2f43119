using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace JoyLib
{
    /// <summary>
    /// One open SQLite database per file; getInstence() is the 2.x database of the program.
    /// </summary>
    public class SqliteDb
    {
        static string defaultDb = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\JoyStudio\JoyHelper\2.0\db\db.s3db";
        static Dictionary<string, SqliteDb> instences = new Dictionary<string, SqliteDb>();

        private string path;
        internal SqliteConnection conn;

        private SqliteDb(string path)
        {
            this.path = path;
            conn = new SqliteConnection("Data Source=" + path);
            conn.Open();
        }

        public static SqliteDb getInstence()
        {
            return getInstence(defaultDb);
        }

        public static SqliteDb getInstence(string path)
        {
            // SQLite opens the file itself, so a path written with '\' gets this system's separator
            path = path.Replace('\\', Path.DirectorySeparatorChar);
            SqliteDb db;
            if (!instences.TryGetValue(path, out db))
            {
                db = new SqliteDb(path);
                instences[path] = db;
            }
            return db;
        }

        public void exec(string sql)
        {
            using (SqliteCommand cmd = new SqliteCommand(sql, conn))
            {
                cmd.ExecuteNonQuery();
            }
        }

        public IDataReader query(string sql)
        {
            SqliteCommand cmd = new SqliteCommand(sql, conn);
            return cmd.ExecuteReader();
        }

        public void close()
        {
            instences.Remove(path);
            conn.Close();
        }
    }
}
