/*
 * Detects which database layout exists under the user's Documents folder, migrates it to the
 * current layout, and then records the version in a text file. isNeedUpgrade must run before
 * start, because it sets the shared static ver that start uses to choose a migration path. The per
 * field lets callers poll progress through getPercent. A 1.x database is read table by table into
 * in-memory lists of small structs. Those rows are then written into a fresh copy of the default
 * 2.x database, while a 2.0 database only gets two new columns.
 */
using System;
using System.Collections;
using System.IO;
using JoyLib;

namespace Upgrade
{
    public class UpgradeDatabase1xTO2x
    {
        /// <summary>
        /// Written to verFile after start finishes; isNeedUpgrade asks for an upgrade whenever the
        /// stored number is lower.
        /// </summary>
        const int curVer = 21;
        static string db1 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\JoyStudio\JoyHelper\TB\db\db.s3db";
        static string db2 = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\JoyStudio\JoyHelper\2.0\db\db.s3db";
        static string db2_default = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\JoyStudio\JoyHelper\2.0\db\db_default.s3db";
        static string verFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\JoyStudio\JoyHelper\db_ver.txt";
        /// <summary>
        /// Set only by isNeedUpgrade. If that was never called it stays 0, and start then takes the
        /// 1.x path.
        /// </summary>
        static int ver = 0;
        /// <summary>
        /// Progress from 0 to 100, set only by upDB1xTo2x; upDB20to21 leaves it unchanged.
        /// </summary>
        static int per = 0;
        
        //判断是否需要升级数据库
        public static bool isNeedUpgrade()
        {
            // A 2.x database with no version file is treated as 2.0 and needs the column upgrade.
            if (!File.Exists(verFile) && File.Exists(db2))
            {
                ver = 20;
                return true;
            }

            if( File.Exists(verFile) )
            {
                // Text that is not a number makes Convert.ToInt16 throw. For example, "20" gives
                // ver 20 and returns true, and "21" returns false.
                ver = Convert.ToInt16(File.ReadAllText(verFile));
                return ( ver < curVer );
            }
            else
            {
                if( File.Exists(db2) )
                {
                    return false;
                }
                else
                {
                    // Only the 1.x database is present, so a full migration is needed.
                    if( File.Exists(db1) )
                    {
                        ver = 10;
                        return true;
                        
                    }
                    else
                    {
                        return false;
                    }
                }
            }
        }

        public static int getPercent()
        {
            return per;
        }

        public static void start()
        {
            if (ver <= 10)
            {
                upDB1xTo2x();
            }

            // The two ranges cannot overlap, so at most one migration runs.
            if (ver > 10 && ver <= 20)
            {
                upDB20to21();
            }

            // Reached even when upDB20to21 swallowed an error, but not when upDB1xTo2x throws,
            // because that method catches nothing.
            setVer(curVer.ToString());
        }

        private static void setVer(string ver)
        {
            File.WriteAllText(verFile, ver);
        }

        private static void upDB20to21()
        {
            // Any exception, such as SQLite rejecting a column that already exists, is swallowed
            // here.
            try
            {
                SqliteDb db = SqliteDb.getInstence(db2);

                //增加打包头和打包模板字段
                var sql = "alter table [store] add headerTpl text default \"\" ";
                db.exec(sql);

                sql = "alter table [store] add goodsTpl text default \"【卡：{数据1} 密：{数据2}】\" ";
                db.exec(sql);
            }
            catch (Exception)
            {

            }
        }

        private static string esc(string s)
        {
            // Doubles single quotes so that a value can sit inside a single-quoted SQL literal,
            // for example O'Neil becomes O''Neil. A null passes through, and concatenating it
            // yields the empty literal ''.
            return s == null ? s : s.Replace("'", "''");
        }

        private static void upDB1xTo2x()
        {
            int i;
            string sql;
            // Holds boxed structs; the loops below cast each element back to its struct type
            // before use.
            ArrayList conf_list = new ArrayList();
                        
            SqliteDb from = SqliteDb.getInstence(db1);
            //导出数据
            sql = "select * from configs";
            var reader = from.query(sql);
            while( reader.Read() )
            {
                structConf conf = new structConf();
                // A NULL column arrives as DBNull, whose ToString gives an empty string, so NULLs
                // are stored as empty text in the new database.
                conf.key = reader["key"].ToString();
                conf.val = reader["val"].ToString();
                conf_list.Add(conf);
            }

            // Progress moves in steps of roughly one eighth: four steps for reading the tables and
            // four for writing them.
            per = 12;

            ArrayList store_list = new ArrayList();
            sql = "select * from store";
            reader = from.query(sql);
            while (reader.Read())
            {
                structStore store = new structStore();
                store.id = reader["id"].ToString();
                store.name = reader["name"].ToString();
                store.keywords = reader["keywords"].ToString();
                store_list.Add(store);
            }

            per = 25;

            ArrayList item_list = new ArrayList();
            sql = "select * from items";
            reader = from.query(sql);
            while (reader.Read())
            {
                structItem item = new structItem();
                item.id = reader["id"].ToString();
                item.number = reader["number"].ToString();
                item.order_id = reader["order_id"].ToString();
                item.pwd = reader["pwd"].ToString();
                item.store_id = reader["store_id"].ToString();
                item_list.Add(item);
            }

            per = 37;

            ArrayList order_list = new ArrayList();
            sql = "select * from orders";
            reader = from.query(sql);
            while (reader.Read())
            {
                structOrder order = new structOrder();
                order.finish_time = reader["finish_time"].ToString();
                order.id = reader["id"].ToString();
                order.item_id = reader["item_id"].ToString();
                order.message = reader["message"].ToString();
                order.order_id = reader["order_id"].ToString();
                order.status = reader["status"].ToString();
                order.subject = reader["subject"].ToString();
                order_list.Add(order);
            }

            per = 50;

            // All four tables are buffered before the source is closed, so reading finishes before
            // any writing starts.
            from.close();

            //导入
            // db2 does not exist yet on this path: it starts as a copy of the default 2.x database.
            File.Copy(db2_default, db2);
            // File.Copy throws if db2 already exists, a case the ver 10 branch of isNeedUpgrade
            // rules out.
            SqliteDb to = SqliteDb.getInstence(db2);

            // Configs use replace into, so 1.x values overwrite any matching keys already in the
            // default database. The other tables use plain inserts.
            for (i = 0; i < conf_list.Count; i++)
            {
                structConf conf = (structConf)conf_list[i];
                sql = "replace into configs ( key , val ) values('" + esc(conf.key) + "','" + esc(conf.val) + "')";
                to.exec(sql);
            }

            per = 62;

            for (i = 0; i < store_list.Count; i++)
            {
                structStore store = (structStore)store_list[i];
                // Every store gets a fixed api value, autoPutOn 0, sendEmail 1, an empty header
                // template, and the same goods template that upDB20to21 uses as its default.
                sql = "insert into store ( id , api , name , keywords  , autoPutOn  , sendEmail , headerTpl , goodsTpl ) values( '" + esc(store.id) + "' , '在线卡密','"+esc(store.name)+"' , '"+esc(store.keywords)+"' , '0','1' , '' , '【卡：{数据1} 密：{数据2}】')";
                to.exec(sql);
            }

            per = 75;

            for (i = 0; i < item_list.Count; i++)
            {
                structItem item = (structItem)item_list[i];
                sql = "insert into items ( id , number , pwd , store_id , order_id ) values ( '" + esc(item.id) + "' , '" + esc(item.number) + "' , '" + esc(item.pwd) + "' , '" + esc(item.store_id) + "' , '" + esc(item.order_id) + "' )";
                to.exec(sql);
            }

            per = 87;

            for (i = 0; i < order_list.Count; i++)
            {
                structOrder order = (structOrder)order_list[i];
                // Every migrated order is given src '1'.
                sql = "insert into orders ( id , src , order_id , subject , status , item_id , message , finish_time ) values( '" + esc(order.id) + "' , '1' , '" + esc(order.order_id) + "' , '" + esc(order.subject) + "' , '" + esc(order.status) + "' , '" + esc(order.item_id) + "' , '" + esc(order.message) + "' , '" + esc(order.finish_time) + "')";
                to.exec(sql);
            }

            per = 100;
        }
    }

    /// <summary>
    /// Buffers one configs row between the two databases, with every column kept as a string.
    /// </summary>
    internal struct structConf
    {
        public string key;
        public string val;
    }

    /// <summary>
    /// Buffers one items row, with every column kept as a string.
    /// </summary>
    internal struct structItem
    {
        public string id;
        public string number;
        public string pwd;
        public string store_id;
        public string order_id;
    }

    /// <summary>
    /// Buffers one orders row, with every column kept as a string.
    /// </summary>
    internal struct structOrder
    {
        public string id;
        public string order_id;
        public string subject;
        public string status;
        public string item_id;
        public string message;
        public string finish_time;
    }

    /// <summary>
    /// Buffers one store row. The 2.x-only store columns are filled with constants at insert time.
    /// </summary>
    internal struct structStore
    {
        public string id;
        public string name;
        public string keywords;
    }
}
