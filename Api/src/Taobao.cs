/*
 * Drives a seller's web session on the Taobao trade pages by fetching HTML with HttpWebRequest and
 * pulling data out with regular expressions. getOrderList pages through paid orders collecting
 * number and title pairs, getOrderInfo reads one order's status, quantity and buyer email, and
 * delivery checks the quantity through getOrderNum before reposting the shipping form with a note.
 * Every request goes through the getContent overloads, which share one CookieContainer and
 * remember the last response. When a fetched page shows the login form, islogon stores its action
 * URL, login posts the stored credentials there, and the original request is repeated. The single
 * instance from getInstence means cookies, credentials and login state are shared by all callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using JoyLib;
using System.Text.RegularExpressions;
using System.Collections;
using System.Windows.Forms;
using System.Diagnostics;

namespace Api
{

    //订单状态：
    //1=>"等待买家付款",
    //2=>"买家已付款，等待卖家发货"
    //3=>"卖家已发货，等待买家确认"
    //4=>"交易成功"
    //0=>其他

    public class Taobao : IApi
    {
        /// <summary>
        /// Sole instance, created by the first getInstence call and reused afterwards.
        /// </summary>
        private static Taobao instence;
        private Conf conf = null;
        /// <summary>
        /// Action URL of the login form, captured by islogon whenever a fetched page contains that
        /// form. login returns -2 while it is still empty, so a login can only happen after some
        /// page has shown the form.
        /// </summary>
        private string loginUrl = "";
        /// <summary>
        /// Set while getOrderList is running; a second call made meanwhile returns null rather than
        /// a list.
        /// </summary>
        private bool isGettingOrderList=false;
        /// <summary>
        /// Shared by every request, so the session cookies set during login are sent with all later
        /// page fetches.
        /// </summary>
        private CookieContainer cookieContainer = new CookieContainer();
        private SqliteDb db;
        private Form MainWin=null;
        /// <summary>
        /// Response of the most recent request that got an answer; delivery posts the shipping form
        /// to its ResponseUri, the address the form page finally came from after any redirect.
        /// </summary>
        private HttpWebResponse lastHttpWebResponse = null;
        private string locationUrl = "";
        
        //单例模式:private构造
        //MainWinObj:由于本类可能在线程中调用，若线程意外死掉，则句柄FormUpdate无效，引起程序异常
        //所以需要传一个MainWinObj，当MainWin死掉时注销
        private Taobao()
        {
            conf = Conf.getInstence();
            db = SqliteDb.getInstence();
            // Credentials are read once from configuration here; login(user, pwd) later replaces
            // them with whatever it was last given.
            taobaoUser = conf.get("taobaoUser");
            taobaoPwd = conf.get("taobaoPwd");
        }
        public void setMainWinObj(Form MainWin)
        {
            this.MainWin = MainWin;
        }
        public string getSrcString()
        {
            return "taobao";
        }

        //单例模式:静态方法获取单例
        public static Taobao getInstence()
        {
            if (instence == null)
            {
                instence = new Taobao();
            }
            return instence;
        }

        //
        //根据订单号发货，获取订单数量
        //返回值：1:订单已发货
        //        2:发货成功
        //        0:发货失败
        //        3:备注超过125个字
        //
        public int delivery(string order_id, string sendMsg)
        {
            int num,i;
            string url,content,result;
            ArrayList hiddenInput=new ArrayList();
            HashMap deliveryPostData = new HashMap();
            // getOrderNum gives -1 for status 3 (already shipped) and 0 for any status other than
            // 2 or a paid order whose quantity cell was not found, so both cases stop before the
            // form page is fetched.
            num=getOrderNum(order_id);
            //发货第0步：获取订单的数量
            if (num == -1)
            {
                return 1;
            }
            else if (num == 0)
            {
                return 0;
            }
            //发货第1步：获取订单发货的form页面
            url = "http://trade.taobao.com/trade/logistics_status.htm?logis_type=1&biz_order_id=" + order_id + "&biz_type=200";
            content = getContent(url);
            // The lazy match keeps only the inner HTML of the first form with id orderForm, up to
            // its first closing form tag.
            Match item = Regex.Match(content, "<form id=\"orderForm\"[^>]+>([\\d\\D]+?)</form>", RegexOptions.IgnoreCase);
            if (item.Success)//获取到订单发货的form，截取表单内部
            {
                content = item.Groups[1].Value;
            }
            else
            {
                Util.sendDebugMsg("发货失败，未获取到<form>！\r\n页面内容：\r\n" + content);
                return 0;
            }
            item = Regex.Match(content, "<input[^>]*?type=['\"]hidden['\"][^>]*?>", RegexOptions.IgnoreCase);
            //获取所有隐藏input标签
            while (item.Success)
            {
                hiddenInput.Add(item.Groups[0].Value);
                item=item.NextMatch();
            }
            if (hiddenInput.Count == 0)
            {
                Util.sendDebugMsg("发货失败，strHiddenInput为空！\r\n页面内容：\r\n" + content);
                return 0;
            }
            for (i = 0; i < hiddenInput.Count; i++)
            {
                // Group 1 is the field name and group 3 its value; the value is only captured when
                // it comes after the name, so <input type="hidden" name="a"> or a value written
                // before the name yields field a with an empty string.
                item = Regex.Match(hiddenInput[i].ToString(), "name=['\"]([^\"']+)['\"]([^>]+value=['\"]([^\"']*)['\"])?", RegexOptions.IgnoreCase);
                if (item.Success)
                {
                    try
                    {
                        deliveryPostData.add(item.Groups[1].Value, item.Groups[3].Value);
                    }
                    catch (KeyNotFoundException)
                    {
                        deliveryPostData.add(item.Groups[1].Value, "");
                    }
                }
            }
            try
            {
                // The form's own event_submit_do_dummy value is kept unless it is missing or
                // empty, in which case 1 is used; the catch treats an absent key like an empty
                // one.
                if (string.IsNullOrEmpty(deliveryPostData.getString("event_submit_do_dummy")))
                {
                    deliveryPostData.add("event_submit_do_dummy", "1");
                }
            }
            catch (KeyNotFoundException)
            {
                deliveryPostData.add("event_submit_do_dummy", "1");
            }
            // Unless the form itself set the field to "anything", the carrier fields, company-name
            // placeholder and weight option are added, so for a form without the field the post
            // carries event_submit_do_dummy=1 plus these defaults.
            if (deliveryPostData.getString("event_submit_do_dummy") != "anything")
            {
                deliveryPostData.add("_fmu.f._0.f", "");
                deliveryPostData.add("_fmu.f._0.fe", "");
                deliveryPostData.add("_fmu.f._0.fet", "");
                deliveryPostData.add("companyName", "请输入物流公司名称");
                deliveryPostData.add("initialWeightOld", "all");
            }
            // The seller's note travels in this field; a note the site finds too long is reported
            // back as return value 3.
            deliveryPostData.add("_fmw.n._0.g", sendMsg);
            //发货第2步：发送表单
            //post：_fmw.n._0.g
            url = lastHttpWebResponse.ResponseUri.ToString();
            result = getContent(url, deliveryPostData);
            // Success and the note-length error are recognised only by text on the result page;
            // any other page counts as failure and is dumped for debugging.
            if (result.IndexOf("恭喜您，操作成功") >= 0)
            {
                return 2;
            }
            else if (result.IndexOf("备注最多不能超过125个字") >= 0)
            {
                return 3;
            }
            else
            {
                // Rebuilds the posted fields as &key=value pairs, without encoding, purely for the
                // debug message.
                string PostData = "";
                foreach(string key in deliveryPostData.Keys){
                    PostData += "&" + key + "=" + deliveryPostData[key].ToString();
                }
                Util.sendDebugMsg("发货失败，结果不为“恭喜您，操作成功”！\r\nPOST数据：\r\n" + PostData + "\r\n表单页面内容：\r\n" + content + "\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n结果页内容：\r\n" + result);
                return 0;
            }
        }

        //获取订单数量
        //返回值：
        //  -1：订单已发货
        //   0：发货失败
        //  >0：数量
        public int getOrderNum(string order_id)
        {
            orderInfo orderinfo;
            // Each call fetches and parses the order detail page again.
            orderinfo = this.getOrderInfo(order_id);
            if (orderinfo.states == 2)//只有状态为2时才有数量
            {
                return orderinfo.num;
            }
            else if(orderinfo.states==3)//为3时发货成功了
            {
                return -1;
            }else{
                return 0;
            }
        }
        public orderInfo getOrderInfo(string order_id)
        {
            string url;
            string content;
            orderInfo result;
            Match item;
            result = new orderInfo();
            // Until the page is parsed, states is 0, num is 0 and email is null; only these three
            // fields are ever set, the rest keep their defaults.
            result.num = 0;
            url = "http://trade.taobao.com/trade/detail/trade_item_detail.htm?biz_order_id=" + order_id + "&his=false";
            content = getContent(url);
            //获取订单状态
            item = Regex.Match(content, "<span class=\"wait\">(.+?)</span>");
            if (item.Success)
            {
                switch (item.Groups[1].Value)
                {
                    case "等待买家付款":
                        result.states = 1;
                        break;
                    case "买家已付款，等待卖家发货":
                        result.states = 2;
                        //只有状态位2的时候才有订单数量
                        item = Regex.Match(content, "<td class=\"num\">([0-9\\.]+)</td>");
                        if (item.Success)
                        {
                            result.num = Convert.ToInt32(item.Groups[1].Value);
                        }
                        break;
                    case "卖家已发货，等待买家确认":
                        result.states = 3;
                        break;
                    case "交易成功":
                        result.states = 4;
                        break;
                    default:
                        result.states = 0;
                        break;
                }
            }else{
                Trace.WriteLine("获取订单状态失败", "错误");
                Util.sendDebugMsg("获取订单状态失败！\r\n页面内容：\r\n" + content);
            }
            //获取Alipay Email
            item = Regex.Match(content, "<a class=\"alipay\" href=\"mailto:(.+?)\">", RegexOptions.IgnoreCase);
            if (item.Success)
            {
                result.email = item.Groups[1].Value;
            }
            else
            {
                Trace.WriteLine("获取Alipay Email失败", "错误");
                Util.sendDebugMsg("获取Alipay Email失败！\r\n页面内容：\r\n" + content);
            }
            return result;
        }

        public ArrayList getOrderList()
        {
            ArrayList result = new ArrayList();
            string content;
            string strSellerID = "";
            Match item;
            structOrderInfo temp;
            int pageNum = 1;
            try
            {
                //控制流程，保证totalPage返回前赋值
                if (isGettingOrderList)
                {
                    return null;
                }
                isGettingOrderList = true;
                //获取卖家id
                content = getContent("http://trade.taobao.com/trade/itemlist/list_sold_items.htm");
                // The seller ID must appear in exactly this hidden input markup; it is needed as
                // sellerNumID in every page query below.
                item = Regex.Match(content, Regex.Escape("<input type=\"hidden\" id=\"sellerNumID\" name=\"sellerNumID\" value=\"") + "([0-9]+?)" + Regex.Escape("\" />"));
                if (item.Success)
                {
                    strSellerID = item.Groups[1].Value;
                }
                else
                {
                    isGettingOrderList = false;
                    Util.sendDebugMsg("无法获取卖家ID！！！\r\n页面内容：\r\n" + content);
                    return result;
                }
                //开始循环获取订单
                //订单筛选条件
                while (true)
                {
                    //order_type字段：
                    //  all_sold：已卖出的物品
                    //  orderList：已付款的物品
                    //  wantbuylist：待购买物品
                    content = getContent("http://trade.taobao.com/trade/itemlist/list_sold_items.htm?_fmt.q._0.a=&_fmt.q._0.au=PAID&_fmt.q._0.b=&_fmt.q._0.bi=&_fmt.q._0.biz=00%3A00&_fmt.q._0.bizo=&_fmt.q._0.bizor=00%3A00&_fmt.q._0.bizord=&_fmt.q._0.c=ALL&_fmt.q._0.l=ALL&_fmt.q._0.sh=All&_fmt.q._0.t=ALL&action=itemlist%2FQueryAction&event_submit_do_query=1&fromTag=true&isArchive=false&isArchiveDefault=0&isOwnOfficialShop=&isQueryMore=false&order=desc&order_type=orderList&pageNum=" + pageNum + "&select_shop_name=&sellerNumID=" + strSellerID + "&user_type=1");
                    item = Regex.Match(content, Regex.Escape("<!--begin 订单块list begin -->") + "([\\s\\S]+?)" + Regex.Escape("<!--end 订单块list end -->"));
                    if (!item.Success)
                    {
                        break;
                    }
                    content = item.Groups[1].Value;
                    //在订单块集合中获取单个订单块
                    item = Regex.Match(content, "订单编号：([0-9]+)" + Regex.Escape("</label>") + "[\\s\\S]+?" + Regex.Escape("查看宝贝详情\" target=\"_blank\">") + "([\\S\\s]+?)" + Regex.Escape("</a>"));
                    while (item.Success)
                    {
                        //在单个订单块中获取单个订单信息
                        temp = new structOrderInfo();
                        temp.id = item.Groups[1].Value;
                        temp.subject = item.Groups[2].Value.Trim();

                        result.Add(temp);
                        item = item.NextMatch();
                    }
                    pageNum++;
                }
            }
            catch(System.Threading.ThreadAbortException)
            {
                isGettingOrderList=false;
            }
            finally
            {
                // Clearing the flag here means an abort or an exception from getContent does not
                // leave later calls returning null.
                isGettingOrderList = false;
            }
            isGettingOrderList = false;
            return result;
        }
        //无需POST数据的url
        string getContent(string url)
        {
            // The overloads below fill in defaults (GET, empty body, login check on) and end in
            // the string version that does the request.
            return getContent(url, "", "GET");
        }
        //POST数据是HashMap类型的
        string getContent(string url, HashMap postDataHaspMap)
        {
            return getContent(url, postDataHaspMap, "POST");
        }
        string getContent(string url, HashMap postDataHaspMap, string method)
        {
            return getContent(url, postDataHaspMap, method, false);
        }
        string getContent(string url, HashMap postDataHaspMap, string method, bool igoreLogin)
        {
            string[] temp;
            int i;
            // Each entry becomes key=URL-encoded value, joined with &, e.g. two entries give
            // "k1=v1&k2=v2"; keys are not encoded.
            temp = new string[postDataHaspMap.Count];
            i = 0;
            foreach (KeyValuePair<string, object> item in postDataHaspMap)
            {
                temp[i++] = item.Key + "=" + Util.UrlEncode(item.Value.ToString());
            }
            return getContent(url, string.Join("&", temp), method, igoreLogin);
        }

        //POST数据是string类型
        string getContent(string url, string postData)
        {
            return getContent(url, postData, "POST");
        }
        string getContent(string url, string postData, string method)
        {
            return getContent(url, postData, method, false);
        }
        string getContent(string url, string postData, string method,bool igoreLogin)
        {
            HttpWebRequest req;
            HttpWebResponse res;
            Stream st;
            StreamReader sr;
            string result="";

            // ASCIIEncoding turns any non-ASCII character into '?', so postData is expected to
            // arrive already URL-encoded, as the HashMap overload and mkPostArg produce it.
            ASCIIEncoding encoding = new ASCIIEncoding();
            req = (HttpWebRequest)WebRequest.Create(url);
            req.Method = method;
            req.CookieContainer = cookieContainer;
            if (method == "POST")
            {
                byte[] PostData = encoding.GetBytes(postData);
                req.ContentType = "application/x-www-form-urlencoded";
                req.ContentLength = PostData.Length;
                Stream newStream = req.GetRequestStream();
                newStream.Write(PostData, 0, PostData.Length);
                newStream.Close();
            }
            try
            {
                // Any failure to get a response, including HTTP error statuses that GetResponse
                // throws, yields an empty string without a login attempt, and lastHttpWebResponse
                // keeps the previous response.
                res = (HttpWebResponse)req.GetResponse();
                lastHttpWebResponse = res;
            }
            catch
            {
                return "";
            }
            try
            {
                // Copies the Set-Cookie header into the shared container; errors such as a missing
                // header are ignored.
                cookieContainer.SetCookies(new Uri(url), res.GetResponseHeader("Set-Cookie"));
            }
            catch
            {
            }
            st = res.GetResponseStream();
            // The body is decoded with the charset the server declares in its response.
            sr = new StreamReader(st, Encoding.GetEncoding(res.CharacterSet));
            result = sr.ReadToEnd();
            sr.Close();

            // A page holding the login form means the session has ended; login passes igoreLogin
            // as true so its own response is returned instead of triggering another login here.
            if (islogon(result) || igoreLogin)
                return result;
            // After login returns 1 the original request is repeated; -1 and -2 are raised as
            // exceptions with their reasons.
            int loginResult=login();
            if (loginResult == 1)
            {
                //登录成功：重新获取原地址
                return getContent(url, postData, method);
            }
            else if(loginResult==-1)
            {
                throw new Exception("请先设置正确的用户名或密码！");
            }
            else if (loginResult == -2)
            {
                throw new Exception("没有登录入口URL");
            }
            else if (loginResult == 0)
            {
                //有时候由于速度过快，被淘宝判定为机器人，服务器返回的不是没有登陆的页面
                //尝试再登录一次
                System.Threading.Thread.Sleep(3000);
                loginResult = login();
                if (loginResult != 1)
                {
                    throw new Exception("登录失败！用户名与密码错误或者网络通信故障！");
                }
                return getContent(url, postData, method);
            }
            throw new Exception("登录失败！未知错误！");
        }
        public bool islogon(string content)
        {
            string rule = "<form id=\"J_StaticForm\" action=\"([\\s\\S]+?)\" method=\"post\">";
            Match item = Regex.Match(content, rule);
            // Finding the form stores its action as loginUrl for the next login; an empty page, as
            // returned when a request fails, counts as logged on.
            if (item.Success)
            {
                loginUrl = item.Groups[1].Value;
                return false;
            }
            else
            {
                return true;
            }
        }
        //登录成功返回1
        //用户名或密码错误或网络故障返回0
        //用户名或密码为空返回-1
        //没有登录URL返回-2
        private string taobaoUser = "";
        private string taobaoPwd="";
        public int login(string user, string pwd)
        {
            // Either credential empty gives -1 before anything is sent.
            if (string.IsNullOrEmpty(user) || string.IsNullOrEmpty(pwd))
            {
                return -1;
            }
            if(string.IsNullOrEmpty(loginUrl)){
                return -2;
            }
            // The credentials are stored before the attempt, so later automatic logins reuse them
            // even if this one fails.
            taobaoUser = user;
            taobaoPwd = pwd;
            string url = loginUrl;
            string result;
            // The first argument uses an empty header so the body starts without &, e.g.
            // "CtrlVersion=1,0,0,7&TPL_username=..." with every value URL-encoded.
            result = getContent(url, mkPostArg("CtrlVersion", "1,0,0,7", "")
                        + mkPostArg("TPL_username", user)
                        + mkPostArg("TPL_password", pwd)
                        + mkPostArg("Submit", "登 录")
                        + mkPostArg("actionForStable", "enable_post_user_action")
                        + mkPostArg("action", "Authenticator")
                        + mkPostArg("TPL_redirect_url", "")
                        + mkPostArg("event_submit_do_login", "anything")
                        + mkPostArg("abtest", "")
                        + mkPostArg("pstrong", "")
                        + mkPostArg("from", "")
                        + mkPostArg("yparam", "")
                        + mkPostArg("done", "")
                        + mkPostArg("loginType", "3"), "POST", true);
            // Success means the response no longer shows the login form; if it still does, islogon
            // has also refreshed loginUrl for the next try.
            if (islogon(result))
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        public int login()
        {
            return login(taobaoUser,taobaoPwd);
        }
        /// <summary>
        /// An empty name yields an empty string so the field is left out; header is the separator
        /// placed before the pair.
        /// </summary>
        string mkPostArg(string name, string val, string header)
        {
            if (name == "")
            {
                return "";
            }
            return header+name + "=" + Util.UrlEncode(val);
        }
        string mkPostArg(string name, string val)
        {
            return mkPostArg(name, val, "&");
        }
    }
}
