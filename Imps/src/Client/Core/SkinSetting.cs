/*
 * Holds the user's skin choice as a ProposedData value that starts as "default", and writes it as
 * a SkinName element for both the window and the local user configuration. HasProposedProperty
 * reports whether that value holds a proposed change. RootNode is empty, so this setting has no
 * wrapper element of its own.
 */
namespace Imps.Client.Core
{
    public class SkinSetting : IUserConfig
    {
        private ProposedData<string> _currentSkinName;

        internal SkinSetting()
        {
            _currentSkinName = new ProposedData<string>("default");
        }

        #region IUserConfig Members

        public ProposedData<string> CurrentSkinName
        {
            get { return _currentSkinName; }
            internal set { _currentSkinName = value; }
        }

        /// <summary>
        /// The element text is whatever CurrentSkinName's string form produces, the same as in
        /// ToLocalUserCfg.
        /// </summary>
        public string ToWndXml()
        {
            return string.Format("<{0}>{1}</{0}>", "SkinName", CurrentSkinName);
        }

        #region IUserConfig Members

        public bool HasProposedProperty
        {
            get { return CurrentSkinName.HasProposedValue; }
        }

        #endregion

        #endregion

        #region IUserConfig Members


        public string RootNode
        {
            get { return string.Empty; }
        }

        #endregion

        #region IUserConfig Members

        public void LoadXml(System.Xml.XmlNode node)
        {

        }

        public void LoadWndXml(System.Xml.XmlNode node)
        {

        }

        #endregion

        #region IUserConfig Members


        public void LoadLocalUserCfg(System.Xml.XmlNode node)
        {

            
        }

        public string ToLocalUserCfg()
        {
            return string.Format("<{0}>{1}</{0}>", "SkinName", CurrentSkinName);
        }

        public void ClearUserCfg()
        {
            
        }

        public void ClearLocalUserCfg()
        {
            
        }

        public void ClearWndCfg()
        {
            
        }

        #endregion
    }
}
