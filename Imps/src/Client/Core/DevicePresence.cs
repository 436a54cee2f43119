/*
 * Holds capability details of a client device. The SMS capability folds three separate flags into
 * a single Y/U/N answer.
 */
using Imps.Common;
using Imps.Utils;

namespace Imps.Client.Core
{
    /// <summary>
    /// 客户端设备设备信息
    /// </summary>
    public class DevicePresence
    {
        public class CapabilityOfSms
        {
            private char _capOfTsms;
            private char _capOfEsms;
            private char _capOfWbsms;

            public char Sms
            {
                get
                {
                    // Any 'Y' wins, then any 'U'; all other values, including unset fields, give
                    // 'N'. For example, N, U, N yields 'U'.
                    if (_capOfEsms == 'Y' || _capOfTsms == 'Y' || _capOfWbsms == 'Y')
                        return 'Y';
                    if (_capOfEsms == 'U' || _capOfTsms == 'U' || _capOfWbsms == 'U')
                        return 'U';
                    return 'N';
                }
            }
        }

        public class CapabilityOfCamera
        {
            private int _zoom;
            private int _pixels;
        }
    }
}
