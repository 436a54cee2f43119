using System;
using System.Collections.Generic;
using System.IO;
using JoyLib;
using Mono.Data.Sqlite;
using Upgrade;
using Xunit;

namespace Tests
{
	// The files that UpgradeDatabase1xTO2x names under the home folder (needs MONO_IOMAP=all).
	static class JoyFiles
	{
		public static readonly string Dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "JoyStudio/JoyHelper");
		public static readonly string Db1 = Path.Combine(Dir, "TB/db/db.s3db");
		public static readonly string Db2 = Path.Combine(Dir, "2.0/db/db.s3db");
		public static readonly string Db2Default = Path.Combine(Dir, "2.0/db/db_default.s3db");
		public static readonly string VerFile = Path.Combine(Dir, "db_ver.txt");

		public static void Clean()
		{
			foreach (string f in new[] { Db1, Db2, Db2Default }) {
				if (File.Exists(f)) {
					SqliteDb.getInstence(f).close();
					File.Delete(f);
				}
			}
			File.Delete(VerFile);
			Directory.CreateDirectory(Path.GetDirectoryName(Db1));
			Directory.CreateDirectory(Path.GetDirectoryName(Db2));
		}

		public static void Exec(string file, string sql, params object[] values)
		{
			using (SqliteConnection c = new SqliteConnection("Data Source=" + file)) {
				c.Open();
				using (SqliteCommand cmd = new SqliteCommand(sql, c)) {
					for (int i = 0; i < values.Length; i++)
						cmd.Parameters.AddWithValue("@p" + i, values[i]);
					cmd.ExecuteNonQuery();
				}
			}
		}

		public static void FromSchema(string file, string schema)
		{
			Exec(file, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "db", schema)));
		}

		public static List<string> Rows(string file, string sql)
		{
			List<string> rows = new List<string>();
			using (SqliteConnection c = new SqliteConnection("Data Source=" + file)) {
				c.Open();
				using (SqliteCommand cmd = new SqliteCommand(sql, c))
				using (SqliteDataReader r = cmd.ExecuteReader()) {
					while (r.Read()) {
						string[] cells = new string[r.FieldCount];
						for (int i = 0; i < cells.Length; i++) cells[i] = r[i].ToString();
						rows.Add(string.Join("|", cells));
					}
				}
			}
			return rows;
		}
	}

	[Collection("Shared statics")]
	public class UpgradeTests : IDisposable
	{
		public UpgradeTests() { JoyFiles.Clean(); }
		public void Dispose() { JoyFiles.Clean(); }

		[Fact]
		public void Upgrades1xDatabaseInto2x()
		{
			string db1 = JoyFiles.Db1;
			JoyFiles.Exec(db1, "create table configs ( key text primary key , val text ); create table store ( id integer primary key , name text , keywords text ); create table items ( id integer primary key , number text , pwd text , store_id integer , order_id text ); create table orders ( id integer primary key , order_id text , subject text , status text , item_id integer , message text , finish_time text )");
			JoyFiles.Exec(db1, "insert into configs values ( @p0 , @p1 )", "sendMsg", "it's yours");
			JoyFiles.Exec(db1, "insert into store values ( @p0 , @p1 , @p2 )", 1, "Tom's card", "card");
			JoyFiles.Exec(db1, "insert into items values ( @p0 , @p1 , @p2 , @p3 , @p4 )", 5, "N-1", "P-1", 1, "31001");
			JoyFiles.Exec(db1, "insert into orders values ( @p0 , @p1 , @p2 , @p3 , @p4 , @p5 , @p6 )", 7, "31001", "Tom's card", "1", 5, "sent", "2011-05-01");
			JoyFiles.FromSchema(JoyFiles.Db2Default, "db_2.1.sql");

			Assert.True(UpgradeDatabase1xTO2x.isNeedUpgrade());
			UpgradeDatabase1xTO2x.start();

			Assert.Equal(100, UpgradeDatabase1xTO2x.getPercent());
			string db2 = JoyFiles.Db2;
			Assert.Equal(new[] { "sendMsg|it's yours" }, JoyFiles.Rows(db2, "select * from configs"));
			Assert.Equal(new[] { "1|在线卡密|Tom's card|card|0|1||【卡：{数据1} 密：{数据2}】" }, JoyFiles.Rows(db2, "select * from store"));
			Assert.Equal(new[] { "5|N-1|P-1|1|31001" }, JoyFiles.Rows(db2, "select * from items"));
			Assert.Equal(new[] { "7|1|31001|Tom's card|1|5|sent|2011-05-01" }, JoyFiles.Rows(db2, "select * from orders"));
			Assert.Equal("21", File.ReadAllText(JoyFiles.VerFile));
			Assert.False(UpgradeDatabase1xTO2x.isNeedUpgrade());
		}

		[Fact]
		public void Upgrades20To21ByAddingTheTemplateColumns()
		{
			string db2 = JoyFiles.Db2;
			JoyFiles.FromSchema(db2, "db_2.0.sql");
			JoyFiles.Exec(db2, "insert into store values ( @p0 , @p1 , @p2 , @p3 , @p4 , @p5 )", 1, "在线卡密", "Game card", "game", "0", "1");

			Assert.True(UpgradeDatabase1xTO2x.isNeedUpgrade());
			UpgradeDatabase1xTO2x.start();

			Assert.Equal(new[] { "|【卡：{数据1} 密：{数据2}】" }, JoyFiles.Rows(db2, "select headerTpl , goodsTpl from store"));
			Assert.Equal("21", File.ReadAllText(JoyFiles.VerFile));
		}

		[Theory]
		[InlineData(null, false, false, false)]
		[InlineData(null, true, true, true)]
		[InlineData("20", false, true, true)]
		[InlineData("21", false, true, false)]
		public void IsNeedUpgradeDecidesFromTheVersionFileAndTheDatabases(string ver, bool db1, bool db2, bool expected)
		{
			if (ver != null) File.WriteAllText(JoyFiles.VerFile, ver);
			if (db1) File.WriteAllText(JoyFiles.Db1, "");
			if (db2) JoyFiles.FromSchema(JoyFiles.Db2, "db_2.1.sql");
			Assert.Equal(expected, UpgradeDatabase1xTO2x.isNeedUpgrade());
		}
	}
}
