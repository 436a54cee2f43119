namespace Imps.Client.CommLayer.NetworkDetect
{
    /// <summary>
    /// Holds no state or behavior.
    /// </summary>
    public class TcpDetect
    {
        public TcpDetect()
        {
            
        }
    }
}
