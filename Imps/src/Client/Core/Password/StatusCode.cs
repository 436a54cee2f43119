namespace Imps.Client.Core.Password
{
    /// <summary>
    /// Status codes of the password service's answers ("status-code" attribute).
    /// </summary>
    public enum StatusCode
    {
        StatusOK = 200,
        StatusSmsValiFailed = 401
    }
}
