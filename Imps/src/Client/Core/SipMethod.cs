namespace Imps.Client.Core
{
    /// <summary>
    /// Sip-C method names (the same values as Imps.Base.Sipc.SipcMethodName).
    /// </summary>
    public static class SipMethod
    {
        public const string INFO = "IN";
    }
}
