// Example host of Api: stores the shop account in the settings (the configs table of the 2.x
// database that Conf reads), then lists, reads and delivers orders through Taobao.
// Before running: the web stand-in on port 8990 (the proxy in App.config); see README.md.
using System;
using System.Collections;
using System.IO;
using Api;
using Mono.Data.Sqlite;

namespace TaobaoExample
{
    class Program
    {
        static void Main(string[] args)
        {
            string db2 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "JoyStudio/JoyHelper/2.0/db/db.s3db");
            if (!File.Exists(db2))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(db2));
                Run(db2, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db/db_2.1.sql")));
            }
            Run(db2, "replace into configs ( key , val ) values ( @p0 , @p1 )", "taobaoUser", "joyshop");
            Run(db2, "replace into configs ( key , val ) values ( @p0 , @p1 )", "taobaoPwd", "shop-pass");

            Taobao taobao = Taobao.getInstence();
            ArrayList list = taobao.getOrderList();
            Console.WriteLine("Paid orders: " + list.Count);
            foreach (structOrderInfo o in list)
                Console.WriteLine("  " + o.id + "  " + o.subject);
            if (list.Count < 2)
            {
                Console.WriteLine("Fewer than two paid orders left: restart the stand-in.");
                return;
            }

            string first = ((structOrderInfo)list[0]).id;
            string second = ((structOrderInfo)list[1]).id;
            foreach (string id in new[] { first, second })
            {
                orderInfo info = taobao.getOrderInfo(id);
                Console.WriteLine("getOrderInfo(" + id + "): states=" + info.states + " num=" + info.num + " email=" + info.email + "; getOrderNum=" + taobao.getOrderNum(id));
            }

            Console.WriteLine("delivery(" + first + ") = " + taobao.delivery(first, "Card G-0001, password pw1. Thank you!"));
            Console.WriteLine("delivery(" + first + ") again = " + taobao.delivery(first, "Card G-0001, password pw1. Thank you!"));
            Console.WriteLine("getOrderInfo(" + first + ").states = " + taobao.getOrderInfo(first).states);
            Console.WriteLine("delivery(" + second + ") with a 126-character note = " + taobao.delivery(second, new string('x', 126)));
            Console.WriteLine("getOrderInfo(" + second + ").states = " + taobao.getOrderInfo(second).states);

            Console.WriteLine("login(\"joyshop\", \"wrong\") = " + taobao.login("joyshop", "wrong"));
        }

        // runs one statement on a database file, the values as parameters @p0, @p1, ...
        static void Run(string file, string sql, params object[] values)
        {
            using (SqliteConnection c = new SqliteConnection("Data Source=" + file))
            {
                c.Open();
                using (SqliteCommand cmd = new SqliteCommand(sql, c))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("@p" + i, values[i]);
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
