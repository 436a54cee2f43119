using Mono.Data.Sqlite;

namespace JoyLib
{
    /// <summary>
    /// The program's settings: the configs (key, val) table of the 2.x database.
    /// </summary>
    public class Conf
    {
        private static Conf instence;

        public static Conf getInstence()
        {
            if (instence == null)
            {
                instence = new Conf();
            }
            return instence;
        }

        // "" for a key that is not set
        public string get(string key)
        {
            using (SqliteCommand cmd = new SqliteCommand("select val from configs where key = @key", SqliteDb.getInstence().conn))
            {
                cmd.Parameters.AddWithValue("@key", key);
                object val = cmd.ExecuteScalar();
                return val == null ? "" : val.ToString();
            }
        }
    }
}
