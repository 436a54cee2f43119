namespace Imps.Client.Core
{
    /// <summary>
    /// 异常的类型
    /// </summary>
    public enum ExceptionType
    {
        /// <summary>
        /// 访问Web资源失败
        /// </summary>
        WebException = 100,
        /// <summary>
        /// Xml数据转换、读取异常
        /// </summary>
        XmlException = 805,
        /// <summary>
        /// Xpath查询异常
        /// </summary>
        XPathException = 810,
        /// <summary>
        /// SSI授权失败
        /// </summary>
        SSIAuthException = 815,
        /// <summary>
        /// 飞信协议异常
        /// </summary>
        SipCException = 820,
        /// <summary>
        /// 普通异常
        /// </summary>
        CommonException = 999
    }
}
