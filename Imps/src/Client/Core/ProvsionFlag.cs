/*
 * Records which provisioning steps have finished as independent booleans, all false on
 * construction. Each is set by whoever completes the step, and nothing here enforces their order.
 */
namespace Imps.Client.Core
{
    public class ProvsionFlag
    {
        /// <summary>
        /// SysCfgInited and SysCfgRefreshed are separate flags, so a refresh neither implies nor
        /// clears the initial one.
        /// </summary>
        private bool _SysCfgInited = false;
        private bool _SmsRequestSended = false;

        private bool _certPicRecived = false;
        private bool _AgreementRecived = false;
        private bool _SysCfgRefreshed = false;

        private bool _isOldProfileRetrived = false;

        public bool SysCfgInited
        {
            get { return _SysCfgInited; }
            set { _SysCfgInited = value; }
        }

        public bool SmsRequestSended
        {
            get { return _SmsRequestSended; }
            set { _SmsRequestSended = value; }
        }
        public bool CertPicRecived
        {
            get { return _certPicRecived; }
            set { _certPicRecived = value; }
        }
        public bool AgreementRecived
        {
            get { return _AgreementRecived; }
            set { _AgreementRecived = value; }
        }
        public bool SysCfgRefreshed
        {
            get { return _SysCfgRefreshed; }
            set { _SysCfgRefreshed = value; }
        }
        public bool IsOldProfileRetrived
        {
            get { return _isOldProfileRetrived; }
            set { _isOldProfileRetrived = value; }
        }
    }

}
