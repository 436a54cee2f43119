/*
 * Pairs a contact with the text of a message for it; the constructor sets both values, and either
 * can be replaced later through its property.
 */
using System.Windows.Forms;
using Imps.Utils;
using Imps.Client.Core;

namespace Imps.Client.Pc
{
    internal class SendSMSItem
    {
        private Contact _contact;
        private string _content;

        public SendSMSItem(Contact contact, string content)
        {
            _contact = contact;
            _content = content;
        }

        public Contact Contact
        {
            get { return _contact; }
            set { _contact = value; }
        }

        public string Content
        {
            get { return _content; }
            set { _content = value; }
        }

    }
}
