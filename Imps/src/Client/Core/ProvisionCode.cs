/*
 * Holds the composite-format templates for provisioning requests and the numeric codes that
 * identify each provisioning step, plus a helper that prefixes a step code onto a web error
 * description.
 */
using System;
using Imps.Utils;

namespace Imps.Client.Core
{
    public class ProvisionCode
    {
        public const String GetSmsValiCode = "PicCertSessionId={0}&PicCertCode={1}&MobileNo={2}";
        /// <summary>
        /// The two literals join at compile time into one const with placeholders {0} to {6}, so
        /// String.Format needs seven arguments in this order.
        /// </summary>
        public const String Subscribe = "MobileNo={0}&Password={1}&ValidateCode={2}" +
                                           "&RequestSource={3}&ExternalOrderFlag={4}&SendSuccessNotifySms={5}&OemTag={6}";
        public const String LoginToSsi = "{0}?mobileno={1}&pwd={2}";
        public const String GetGeneralInfo = "{0}?T={1}&p1={2}&p2={3}";
    }

    public class ProvisionBizCode
    {
        /// <summary>
        /// Each later code adds one, giving 1100 through 1109 (SetNewProfile = 1109); inserting a
        /// constant mid-chain renumbers every code after it.
        /// </summary>
        public const int InitSysCfg = 1100;
        public const int GetCertPic = InitSysCfg + 1;
        public const int GetAgreement = GetCertPic + 1;
        public const int SendSmsCertCode = GetAgreement + 1;
        public const int GetFeeInfo = SendSmsCertCode + 1;
        public const int Subscribe = GetFeeInfo + 1;
        public const int RefreshSysCfg = Subscribe + 1;
        public const int LoginToSSI = RefreshSysCfg + 1;
        public const int RetriveOldProfile = LoginToSSI + 1;
        public const int SetNewProfile = RetriveOldProfile + 1;

        public static string GetErrorCode(int bizCode, System.Net.WebException wEx)
        {
            // For bizCode 1105 the result is "1105" followed directly by the text from
            // ExceptionHandler.HandleWebException, with no separator.
            return String.Format("{0}{1}", bizCode, ExceptionHandler.HandleWebException(wEx));
        }
    }
}
