namespace Imps.Client.Pc
{
    /// <summary>
    /// A handler without arguments, run by UiErrorHelper.HandEventSafely.
    /// </summary>
    public delegate void SimpleEventHandler();
}
