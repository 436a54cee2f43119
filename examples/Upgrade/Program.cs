// Example host of Upgrade: lays out the databases that an install finds, then checks and
// upgrades them as the program does when it starts.
//   mono UpgradeExample.exe 1x   a 1.x database with rows, and the default 2.x database of the new install
//   mono UpgradeExample.exe 20   a 2.0 database without the version file
//   mono UpgradeExample.exe      only the check and the upgrade (run again: no upgrade needed)
// The upgrade writes its paths with '\': run it with MONO_IOMAP=all (see README.md).
using System;
using System.Data;
using System.IO;
using System.Threading;
using JoyLib;
using Mono.Data.Sqlite;
using Upgrade;

namespace UpgradeExample
{
    class Program
    {
        static string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "JoyStudio/JoyHelper");
        static string db1 = Path.Combine(dir, "TB/db/db.s3db");
        static string db2 = Path.Combine(dir, "2.0/db/db.s3db");
        static string db2Default = Path.Combine(dir, "2.0/db/db_default.s3db");
        static string verFile = Path.Combine(dir, "db_ver.txt");
        static string schemaDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db");

        static void Main(string[] args)
        {
            string mode = args.Length > 0 ? args[0] : "";
            if (mode == "1x" || mode == "20")
            {
                foreach (string f in new[] { db1, db2, db2Default, verFile })
                    File.Delete(f);
                Directory.CreateDirectory(Path.GetDirectoryName(db1));
                Directory.CreateDirectory(Path.GetDirectoryName(db2));
            }
            if (mode == "1x")
            {
                Run(db1, "create table configs ( key text primary key , val text ); create table store ( id integer primary key , name text , keywords text ); create table items ( id integer primary key , number text , pwd text , store_id integer , order_id text ); create table orders ( id integer primary key , order_id text , subject text , status text , item_id integer , message text , finish_time text )");
                Run(db1, "insert into configs ( key , val ) values ( @p0 , @p1 )", "taobaoUser", "joyshop");
                Run(db1, "insert into configs ( key , val ) values ( @p0 , @p1 )", "sendMsg", "Thanks, here's your card");
                Run(db1, "insert into store ( id , name , keywords ) values ( @p0 , @p1 , @p2 )", 1, "Game card 10", "game");
                Run(db1, "insert into store ( id , name , keywords ) values ( @p0 , @p1 , @p2 )", 2, "Tom's phone card", "phone");
                Run(db1, "insert into items ( id , number , pwd , store_id , order_id ) values ( @p0 , @p1 , @p2 , @p3 , @p4 )", 1, "G-0001", "pw1", 1, "31001");
                Run(db1, "insert into items ( id , number , pwd , store_id , order_id ) values ( @p0 , @p1 , @p2 , @p3 , @p4 )", 2, "P-0001", "pw2", 2, "");
                Run(db1, "insert into orders ( id , order_id , subject , status , item_id , message , finish_time ) values ( @p0 , @p1 , @p2 , @p3 , @p4 , @p5 , @p6 )", 1, "31001", "Game card 10", "1", 1, "sent", "2011-05-01 10:00:00");
                Run(db1, "insert into orders ( id , order_id , subject , status , item_id , message , finish_time ) values ( @p0 , @p1 , @p2 , @p3 , @p4 , @p5 , @p6 )", 2, "31002", "Tom's phone card", "0", 0, "", "");
                // the new install's default 2.x database
                Run(db2Default, File.ReadAllText(Path.Combine(schemaDir, "db_2.1.sql")));
            }
            else if (mode == "20")
            {
                Run(db2, File.ReadAllText(Path.Combine(schemaDir, "db_2.0.sql")));
                Run(db2, "insert into store ( id , api , name , keywords , autoPutOn , sendEmail ) values ( @p0 , @p1 , @p2 , @p3 , @p4 , @p5 )", 1, "在线卡密", "Game card 10", "game", "0", "1");
            }

            bool need = UpgradeDatabase1xTO2x.isNeedUpgrade();
            Console.WriteLine("isNeedUpgrade() = " + need);
            if (!need)
            {
                Console.WriteLine("No upgrade needed.");
                return;
            }

            Thread t = new Thread(UpgradeDatabase1xTO2x.start);
            t.Start();
            int last = -1;
            do
            {
                int per = UpgradeDatabase1xTO2x.getPercent();
                if (per != last)
                    Console.WriteLine("getPercent() = " + per);
                last = per;
                Thread.Sleep(1);
            } while (t.IsAlive);
            if (UpgradeDatabase1xTO2x.getPercent() != last)
                Console.WriteLine("getPercent() = " + UpgradeDatabase1xTO2x.getPercent());

            SqliteDb db = SqliteDb.getInstence(db2);
            foreach (string table in new[] { "configs", "store", "items", "orders" })
            {
                Console.WriteLine("[" + table + "]");
                IDataReader r = db.query("select * from " + table);
                while (r.Read())
                {
                    string row = "";
                    for (int i = 0; i < r.FieldCount; i++)
                        row += (i > 0 ? " | " : "  ") + r.GetName(i) + "=" + r[i];
                    Console.WriteLine(row);
                }
                r.Close();
            }
            db.close();
            Console.WriteLine("db_ver.txt: " + File.ReadAllText(verFile));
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
