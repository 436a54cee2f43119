namespace Imps.Client.Core
{
    /// <summary>
    /// Error type codes of failed buddy requests, given to ImpsErrorEventArgs.
    /// </summary>
    public enum BizErrorCode
    {
        AddBuddyUnknown = 403,
        RequestBadRequest = 404,
        RequestInternalServerError = 405,
        RequestAddBuddyAlreadyExist = 406,
        RequestAddMobileBuddyAlreadyExist = 407,
        RequestAddMobileBuddyLimitExceeded = 408,
        RequestAddBuddyTooMuch = 409,
        RequestMoibleNoNotExist = 410
    }
}
