// Stand-in for the shop site that Api.Taobao reads and posts: trade.taobao.com (sold-items list over
// pages, order detail, delivery form and its post) and its login form on login.taobao.com.
// The seller's account and the orders come from shop.txt beside the program; the orders' states
// and the logged-in sessions then live in memory. Pages are sent as UTF-8.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Stubs.Web
{
	public class Shop : IHandler
	{
		const int PageSize = 3;
		const string LoginUrl = "http://login.taobao.com/member/login.jhtml";
		// by state: 0 closed, 1 waiting for payment, 2 paid, 3 delivered, 4 done
		static readonly string[] StateText = { "交易关闭", "等待买家付款", "买家已付款，等待卖家发货", "卖家已发货，等待买家确认", "交易成功" };

		class Order
		{
			public string Id, Mail, Subject;
			public int State, Num;
		}

		string user, pwd, sellerId;
		readonly List<Order> orders = new List<Order>();
		readonly Dictionary<string, string> sessions = new Dictionary<string, string>(); // session id -> form token
		readonly object sync = new object();

		public Shop()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "shop.txt");
			if (!File.Exists(file)) return;
			foreach (string raw in File.ReadAllLines(file, Encoding.UTF8)) {
				string line = raw.Trim();
				if (line == "" || line.StartsWith("#")) continue;
				string[] f = line.Split(new[] { ' ' }, 6, StringSplitOptions.RemoveEmptyEntries);
				if (f[0] == "account") {
					user = f[1]; pwd = f[2]; sellerId = f[3];
				} else if (f[0] == "order") {
					orders.Add(new Order { Id = f[1], State = int.Parse(f[2]), Num = int.Parse(f[3]), Mail = f[4], Subject = f[5] });
				}
			}
		}

		public bool Serves(string host)
		{
			return host == "trade.taobao.com" || host == "login.taobao.com";
		}

		public Response Handle(Request req)
		{
			Dictionary<string, string> q = Form(req.Query);
			lock (sync) {
				if (req.Host == "login.taobao.com")
					return req.Path == "/member/login.jhtml" ? Login(req) : null;
				string session = Session(req);
				if (session == null) return LoginPage("");
				switch (req.Path) {
				case "/trade/itemlist/list_sold_items.htm":
					return SoldItems(q);
				case "/trade/detail/trade_item_detail.htm":
					return Detail(q);
				case "/trade/logistics_status.htm":
					return req.Method == "POST" ? Deliver(session, Form(Encoding.ASCII.GetString(req.Body))) : DeliveryForm(session, q);
				}
				return null;
			}
		}

		// The login post: the right account starts a session (its cookie serves all of .taobao.com).
		Response Login(Request req)
		{
			if (req.Method != "POST") return LoginPage("");
			Dictionary<string, string> f = Form(Encoding.ASCII.GetString(req.Body));
			if (user == null || Get(f, "TPL_username") != user || Get(f, "TPL_password") != pwd)
				return LoginPage("您输入的密码和账户名不匹配，请重新输入。");
			string id = Guid.NewGuid().ToString("N");
			sessions[id] = Guid.NewGuid().ToString("N").Substring(0, 12);
			Response r = Page("登录成功", "<p>" + user + "，欢迎回来！</p>");
			r.Cookies.Add("_tb_session=" + id + "; Domain=.taobao.com; Path=/");
			return r;
		}

		// The session id of the request's cookie, null when it has none that is logged in.
		string Session(Request req)
		{
			foreach (string c in (req.Header("Cookie") ?? "").Split(';')) {
				string[] kv = c.Trim().Split(new[] { '=' }, 2);
				if (kv.Length == 2 && kv[0] == "_tb_session" && sessions.ContainsKey(kv[1])) return kv[1];
			}
			return null;
		}

		// The sold items: the seller's id, and one page of orders (only paid ones when asked so).
		Response SoldItems(Dictionary<string, string> q)
		{
			string body = "<input type=\"hidden\" id=\"sellerNumID\" name=\"sellerNumID\" value=\"" + sellerId + "\" />\n";
			if (q.Count > 0 && Get(q, "sellerNumID") != sellerId)
				return Page("已卖出的宝贝", body + "<p>参数错误。</p>");
			bool paid = Get(q, "_fmt.q._0.au") == "PAID";
			List<Order> list = orders.FindAll(o => !paid || o.State == 2);
			int page;
			if (!int.TryParse(Get(q, "pageNum"), out page)) page = 1;
			int from = (page - 1) * PageSize;
			if (from < 0 || from >= list.Count)
				return Page("已卖出的宝贝", body + "<p>没有符合条件的宝贝。</p>");
			StringBuilder sb = new StringBuilder(body);
			sb.Append("<!--begin 订单块list begin -->\n");
			for (int i = from; i < list.Count && i < from + PageSize; i++) {
				Order o = list[i];
				sb.Append("<table class=\"order\">\n<tr><td><label>订单编号：" + o.Id + "</label></td><td>" + o.Mail + "</td></tr>\n");
				sb.Append("<tr><td><a href=\"http://item.taobao.com/item.htm?id=" + o.Id + "\" title=\"查看宝贝详情\" target=\"_blank\">" + o.Subject + "</a></td>");
				sb.Append("<td>" + o.Num + "</td><td>" + StateText[o.State] + "</td></tr>\n</table>\n");
			}
			sb.Append("<!--end 订单块list end -->\n");
			sb.Append("<p>第 " + page + " 页，共 " + ((list.Count + PageSize - 1) / PageSize) + " 页</p>");
			return Page("已卖出的宝贝", sb.ToString());
		}

		Response Detail(Dictionary<string, string> q)
		{
			Order o = Find(Get(q, "biz_order_id"));
			if (o == null) return Page("交易详情", "<p>您查看的交易不存在。</p>");
			return Page("交易详情", "<p>订单编号：" + o.Id + "</p>\n<p>当前订单状态：<span class=\"wait\">" + StateText[o.State] + "</span></p>\n"
				+ "<table><tr><th>宝贝</th><th>数量</th></tr><tr><td>" + o.Subject + "</td><td class=\"num\">" + o.Num + "</td></tr></table>\n"
				+ "<p>买家支付宝：<a class=\"alipay\" href=\"mailto:" + o.Mail + "\">" + o.Mail + "</a></p>");
		}

		// The delivery form of a paid order; its token ties the post to the session.
		Response DeliveryForm(string session, Dictionary<string, string> q)
		{
			Order o = Find(Get(q, "biz_order_id"));
			if (o == null || o.State != 2) return Page("发货", "<p>该订单当前状态不能发货。</p>");
			return Page("发货", "<p>订单编号：" + o.Id + "</p>\n<form id=\"orderForm\" name=\"orderForm\" action=\"\" method=\"post\">\n"
				+ "<input type=\"hidden\" name=\"_tb_token_\" value=\"" + sessions[session] + "\" />\n"
				+ "<input type=\"hidden\" name=\"action\" value=\"trade/LogisticsAction\" />\n"
				+ "<input type=\"hidden\" name=\"biz_order_id\" value=\"" + o.Id + "\" />\n"
				+ "<p>物流公司：<input type=\"text\" name=\"companyName\" value=\"\" /></p>\n"
				+ "<p>备注：<textarea name=\"_fmw.n._0.g\"></textarea></p>\n"
				+ "<input type=\"submit\" name=\"event_submit_do_dummy\" value=\"确认\" />\n</form>");
		}

		// The delivery post: marks the paid order delivered.
		Response Deliver(string session, Dictionary<string, string> f)
		{
			if (Get(f, "_tb_token_") != sessions[session] || Get(f, "event_submit_do_dummy") == "")
				return Page("发货", "<p>页面已过期，请重新操作。</p>");
			Order o = Find(Get(f, "biz_order_id"));
			if (o == null || o.State != 2) return Page("发货", "<p>该订单当前状态不能发货。</p>");
			if (Get(f, "_fmw.n._0.g").Length > 125) return Page("发货", "<p class=\"error\">备注最多不能超过125个字。</p>");
			o.State = 3;
			return Page("发货", "<p>恭喜您，操作成功！订单 " + o.Id + " 已发货。</p>");
		}

		Order Find(string id)
		{
			return orders.Find(o => o.Id == id);
		}

		static Response LoginPage(string error)
		{
			return Page("登录", "<form id=\"J_StaticForm\" action=\"" + LoginUrl + "\" method=\"post\">\n<p class=\"error\">" + error + "</p>\n"
				+ "<input type=\"text\" name=\"TPL_username\" />\n<input type=\"password\" name=\"TPL_password\" />\n"
				+ "<input type=\"submit\" name=\"Submit\" value=\"登 录\" />\n</form>");
		}

		static Response Page(string title, string body)
		{
			return Response.Text("<html><head><meta charset=\"utf-8\" /><title>" + title + " - 淘宝网</title></head><body>\n" + body + "\n</body></html>", Encoding.UTF8);
		}

		// name=value&... of a query or a form post, decoded as UTF-8
		static Dictionary<string, string> Form(string text)
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			foreach (string pair in text.Split('&')) {
				if (pair == "") continue;
				string[] kv = pair.Split(new[] { '=' }, 2);
				d[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
			}
			return d;
		}

		static string Get(Dictionary<string, string> d, string key)
		{
			string v;
			return d.TryGetValue(key, out v) ? v : "";
		}
	}
}
