/*
 * Loads general, window and local user settings from XML nodes, writes the latter two back as
 * strings, and clears each set.
 */
using System.Xml;

namespace Imps.Client.Core
{
    public interface IUserConfig
    {
        string RootNode { get; }

        void LoadXml(XmlNode node);
        void LoadWndXml(XmlNode node);
        void LoadLocalUserCfg(XmlNode node);
        string ToWndXml();
        string ToLocalUserCfg();
        void ClearUserCfg();
        void ClearLocalUserCfg();
        void ClearWndCfg();
    }
}
