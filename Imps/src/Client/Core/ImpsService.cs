/*
 * Describes one value-added service: ID, name and description are set only in the constructor,
 * while the subscription flag can also be changed through the internal setter.
 */
namespace Imps.Client.Core
{
    /// <summary>
    /// 增值服务
    /// </summary>
    public class ImpsService
    {
        string _id;
        string _name;
        string _desc;
        bool _subscribed;

        public ImpsService(string id, string name, string description, bool subscribed)
        {
            _id = id;
            _name = name;
            _desc = description;
            _subscribed = subscribed;
        }

        public string ID
        {
            get { return _id; }
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _desc; }
        }

        public bool Subscribed
        {
            get { return _subscribed; }
            // Internal, so code outside this assembly can read the subscription state but cannot
            // change it.
            internal set { _subscribed = value; }
        }
    }
}
