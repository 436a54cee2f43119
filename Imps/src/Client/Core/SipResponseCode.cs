namespace Imps.Client.Core
{
    /// <summary>
    /// Sip-C response codes that the contact group operations compare the status code with.
    /// </summary>
    public static class SipResponseCode
    {
        public const int BadRequest = 400;
        public const int InternalServerError = 500;
    }

    /// <summary>
    /// Sip-C response codes that the contact list operations handle; cast to int for comparison.
    /// </summary>
    public enum SIPResponseCode
    {
        Client_BadRequest = 400,
        Client_NotFound = 404,
        Client_TooManyConcurrentRequest = 486,
        Server_InternalError = 500,
        Server_Busy = 503,
    }
}
