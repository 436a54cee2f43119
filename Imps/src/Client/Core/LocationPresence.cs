/*
 * Holds a city and a distance text read from the attributes of a location element; both stay null
 * until set or loaded.
 */
using System.Xml;
using Imps.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 表示参与者的LOCATION状态
    /// </summary>
    public class LocationPresence
    {
        private string _city;      
        private string _distance;

        /// <summary>
        /// 构造函数
        /// </summary>
        public LocationPresence()
        { }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="city">所在的城市</param>
        /// <param name="distance">距离1km以内,在同一个区域，</param>
        public LocationPresence(string city, string distance)
        {
            _city = city;
            _distance = distance;
        }

        /// <summary>
        /// 所在的城市
        /// </summary>
        public string City
        {
            get { return _city; }
            set { _city = value; }
        }

        /// <summary>
        /// 距离1km以内,在同一个区域，
        /// </summary>
        public string Distance
        {
            get { return _distance; }
            set { _distance = value; }
        }

        public void LoadXmlNode(XmlNode node)
        {
            // Looks for a direct child element named location. If there is none, earlier values
            // are kept. Example: a node containing <location city="X" distance="Y"/> sets City to
            // X and Distance to Y.
            node = node.SelectSingleNode("location");
            if (node != null)
            {
                _city = XmlHelper.ReadXmlAttributeString(node, @"city");
                _distance = XmlHelper.ReadXmlAttributeString(node, @"distance");
            }
        }
    }
}
