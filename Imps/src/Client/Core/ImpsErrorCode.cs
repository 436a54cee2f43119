/*
 * Gives names to the integer result codes used by the client core, sorted into groups by area:
 * general, provisioning, chat, contacts, ring-back (crbt), external service and login. Numbers are
 * reused across groups, and also inside the crbt group, so a code's meaning depends on the
 * operation that produced it, and comparing a code with a constant from another group can match by
 * accident.
 */
using Imps.Client.Base;
using Imps.Client.Utils;

namespace Imps.Client.Core
{
    //errorCode -1 is user defined error
    public class ImpsErrorCode
    {
        /// <summary>
        /// OK and General_True are both 0, so either one tests for success.
        /// </summary>
        public const int OK = 0;
        public const int SystemErr = -1;
        /// <summary>
        /// ParameterInvalid lies outside every numbered range below, and is separate from
        /// General_ParameterErr, which is 108.
        /// </summary>
        public const int ParameterInvalid = 900;
        public const int UserNotRegistered = 1;
        public const int StkCmdParseErr = 2;
        public const int AlreadyRegistered = 3;
        public const int Unknown = 4;
        public const int GeneralErr = 10;
        public const int EmptyMo = 11;
        public const int SmsCmdErr = 12;
        public const int DestUserNotRegistered = 13;
        public const int DestUserNotOnline = 14;
        public const int InDestBlackList = 15;
        public const int DestMobileNoNotFind = 16;
        public const int CannotSendToSelf = 17;
        public const int IsForbiddenUser = 18;
        public const int DestIsForbiddenUser = 19;
        public const int QqEngine_WorkerQueueFull = 20;

        #region GeneralProblem
        /// <summary>
        /// General results run from 101 to 111 and from 150 to 157, with the 0 success value shared
        /// with OK.
        /// </summary>
        public const int General_True = 0;
        public const int General_False = 101;
        public const int General_Pending = 102;
        public const int General_SmsCertificateCodeWrong = 103;
        public const int General_PasswordWrong = 104;
        public const int General_PasswordFormatError = 105;
        public const int General_NicknameCanNotEmpty = 106;
        public const int General_TooManyCertificateRequest = 107;
        public const int General_ParameterErr = 108;
        public const int General_SidFormatErr = 109;
        public const int General_NameCanNotEmpty = 110;
        public const int General_FileSizeExceedLimit = 111;
        public const int General_ResponseTimeOut = 150;
        public const int General_RequestSendFailed = 151;
        public const int General_BadRequest = 152;
        public const int General_InternalServerError = 153;
        public const int General_DataDuplicated = 154;
        public const int General_LimitExceeded = 155;
        public const int General_486 = 156;
        public const int General_NotFound = 157;
        #endregion

        #region ProvisionProblem
        /// <summary>
        /// Provisioning codes use 200 to 207 and then 210 to 211; 208 and 209 are left unused.
        /// </summary>
        public const int Provision_SidAllocError = 200;
        public const int Provision_DomainAllocError = 201;
        public const int Provision_PoolAllocError = 202;
        public const int Provision_AdAccountNotExist = 203;
        public const int Provision_AdAccessError = 204;
        public const int Provision_EnableLcsFail = 205;
        public const int Provision_ImpsDbError = 206;
        public const int Provision_RegUserInfoError = 207;
        public const int Provision_AlreadyForbidden = 210;
        public const int Provision_UserNotForbidden = 211;
        #endregion ProvisionProblem

        #region ChatProblem
        /// <summary>
        /// Chat codes occupy 300 to 302.
        /// </summary>
        public const int Chat_UnexpectedQQMessage = 300;
        public const int Chat_QQMessageDropped = 301;
        public const int Chat_DiscardSmsInNight = 302;
        #endregion

        #region FriendlistProblem
        /// <summary>
        /// Contact-list codes are 401 and 402.
        /// </summary>
        public const int Contact_IsNotBuddy = 401;
        public const int Contact_GroupNotEmpty = 402;
        #endregion

        #region Rendering

        /// <summary>
        /// Crbt_Success and Crbt_Error share 500 and 501 with the download and set-to-buddy
        /// variants below, so all three names in each pair compare equal.
        /// </summary>
        public const int Crbt_Success = 500;
        public const int Crbt_Error = 501;
        // has crbt for current user downloads
        public const int Crbt_Download_Success = 500;
        public const int Crbt_Download_Error = 501;
        // has crbt for buddy when setting crbt to buddy
        public const int Crbt_SetCrbtToBuddy_Success = 500;
        public const int Crbt_SetCrbtToBuddy_Error = 501;
        // no crbt for current user downloads
        public const int Crbt_Download_NoCrbt = 502;
        // no crbt for buddy when setting crbt to buddy
        public const int Crbt_SetCrbtToBuddy_NoCrbt = 502;

        // download overflow, refuse to download
        public const int Crbt_Download_CrbtOverflow = 503;
        // set crbt overflow, refuse to set crbt to buddy
        public const int Crbt_SetCrbtToBuddy_CrbtOverflow = 503;
        // crbt for user exists, ignore the request and client should terminate session with cserver
        public const int Crbt_Download_CrbtExisted = 504;

        /// <summary>
        /// set crbt for buddy, invalid user group id
        /// </summary>
        public const int Crbt_SetCrbtToBuddy_InvalidGroupId = 505;

        /// <summary>
        /// set crbt for buddy, want to set others with
        /// </summary>
        public const int Crbt_SetCrbtToBuddy_NotOwn = 506;

        /// <summary>
        /// 507 is used only by this constant, so it is the one crbt result that cannot be confused
        /// with another crbt name.
        /// </summary>
        public const int Crbt_WithoutCrbtService = 507;

        #endregion

        #region ExService

        /// <summary>
        /// 500 and 501 here are the same numbers as Crbt_Success and Crbt_Error, so the caller has
        /// to know which service answered.
        /// </summary>
        public const int ExService_Conflict = 500;
        public const int ExService_NotFound = 501;

        #endregion

        #region Login

        /// <summary>
        /// Login failures use the 2001 to 2004 range, which lies clear of every other group in this
        /// class.
        /// </summary>
        public const int Login_ConnectFailed = 2001;
        public const int Login_SsiAuthFailed = 2002;
        public const int Login_SidRetriveFailed = 2003;
        public const int Login_SipCProxyConnectFailed = 2004;

        #endregion
    }
}
