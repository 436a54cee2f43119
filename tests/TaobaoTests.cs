using System;
using System.Collections;
using System.Collections.Generic;
using Api;
using Xunit;

namespace Tests
{
	// Taobao against the shop stand-in (stubs/Web/Shop.cs with stubs/Web/shop.txt), started afresh
	// for each test: its orders are back in their first states and it knows no session, so the
	// first page asks for a login.
	[Collection("Shared statics")]
	public class TaobaoTests : IDisposable
	{
		const string User = "joyshop", Pwd = "shop-pass";
		WebStand web;

		public TaobaoTests()
		{
			JoyFiles.Clean();
			JoyFiles.FromSchema(JoyFiles.Db2, "db_2.1.sql");
			JoyFiles.Exec(JoyFiles.Db2, "insert into configs values ( @p0 , @p1 )", "taobaoUser", User);
			JoyFiles.Exec(JoyFiles.Db2, "insert into configs values ( @p0 , @p1 )", "taobaoPwd", Pwd);
			web = new WebStand();
		}

		public void Dispose()
		{
			web.Dispose();
			JoyFiles.Clean();
		}

		[Fact]
		public void LogsInWithTheAccountAndFailsWithAWrongOrEmptyOne()
		{
			Taobao t = Taobao.getInstence();
			Assert.Equal(4, t.getOrderList().Count); // logged in on the first page, with the account from Conf
			Assert.Equal(-1, t.login("", ""));
			Assert.Equal(0, t.login(User, "wrong"));

			web.Dispose();
			web = new WebStand(); // a new site: the next page asks for a login, with the wrong password now
			Exception e = Assert.Throws<Exception>(() => t.getOrderInfo("31001"));
			Assert.Equal("登录失败！用户名与密码错误或者网络通信故障！", e.Message);
			Assert.Equal(1, t.login(User, Pwd));
		}

		[Fact]
		public void ListsThePaidOrdersOfAllPages()
		{
			List<string> got = new List<string>();
			foreach (structOrderInfo o in Taobao.getInstence().getOrderList())
				got.Add(o.id + " " + o.subject);
			Assert.Equal(new[] { "31001 10 元游戏点卡", "31002 30 元手机充值卡", "31004 50 元游戏点卡", "31007 100 元手机充值卡" }, got);
		}

		[Fact]
		public void ReadsAnOrder()
		{
			orderInfo info = Taobao.getInstence().getOrderInfo("31004");
			Assert.Equal(2, info.states);
			Assert.Equal(5, info.num);
			Assert.Equal("dan@example.com", info.email);
		}

		[Fact]
		public void DeliversAPaidOrderWithAMessage()
		{
			Taobao t = Taobao.getInstence();
			Assert.Equal(2, t.delivery("31001", "Card G-0001, password pw1"));
			Assert.Equal(3, t.getOrderInfo("31001").states);
		}

		[Fact]
		public void DeliveryAnswersAlreadyDeliveredNotPaidAndTooLongNote()
		{
			Taobao t = Taobao.getInstence();
			Assert.Equal(1, t.delivery("31005", "again"));
			Assert.Equal(0, t.delivery("31003", "not paid"));
			Assert.Equal(3, t.delivery("31002", new string('x', 126)));
			Assert.Equal(2, t.getOrderInfo("31002").states);
		}

		[Theory]
		[InlineData("31003", 1)]
		[InlineData("31007", 2)]
		[InlineData("31005", 3)]
		[InlineData("31006", 4)]
		[InlineData("31008", 0)]
		[InlineData("99999", 0)]
		public void GetOrderInfoMapsTheStateText(string id, int state)
		{
			Assert.Equal(state, Taobao.getInstence().getOrderInfo(id).states);
		}

		[Theory]
		[InlineData("31005", -1)]
		[InlineData("31003", 0)]
		[InlineData("31002", 2)]
		public void GetOrderNumIsTheQuantityOfAPaidOrderOnly(string id, int num)
		{
			Assert.Equal(num, Taobao.getInstence().getOrderNum(id));
		}

		[Fact]
		public void IslogonIsFalseOnThePageWithTheLoginForm()
		{
			Taobao t = Taobao.getInstence();
			Assert.False(t.islogon("<form id=\"J_StaticForm\" action=\"http://login.taobao.com/member/login.jhtml\" method=\"post\">"));
			Assert.True(t.islogon("<p>恭喜您，操作成功！</p>"));
		}
	}
}
