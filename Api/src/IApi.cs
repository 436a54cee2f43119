/*
 * Declares the shop operations the program uses (listing orders, reading one order, shipping it
 * with a note) and the structs that carry order data between them.
 */
using System.Collections;
using System.Windows.Forms;
namespace Api
{
    public interface IApi
    {
        ArrayList getOrderList();
        int getOrderNum(string order_id);
        orderInfo getOrderInfo(string order_id);
        int delivery(string order_id, string sendMsg);
        string getSrcString();
        void setMainWinObj(Form MainWin);
    }
    /// <summary>
    /// Filled by getOrderInfo, where states is 1 to 4 for the known trade stages and 0 otherwise.
    /// </summary>
    public struct orderInfo
    {
        public int states;
        public float totalMoney;
        public float price;
        public int num;
        public string subject;
        public string id;
        public string email;
        public string address;
        public string tel;
    }
    public struct structOrderInfo
    {
        public string id;
        public string subject;
    }
}
