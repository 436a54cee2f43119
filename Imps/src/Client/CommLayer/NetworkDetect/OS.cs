using System;

namespace Imps.Client.CommLayer.NetworkDetect
{
    /// <summary>
    /// Windows versions as Environment.OSVersion.Version reports them.
    /// </summary>
    static class OS
    {
        public static readonly Version Windows2000 = new Version(5, 0);
    }
}
