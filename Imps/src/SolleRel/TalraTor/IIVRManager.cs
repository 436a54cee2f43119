namespace SolleRel.TalraTor
{
    /// <summary>
    /// The IVR (voice) manager of the host window (see TalraTor.IVRManager).
    /// </summary>
    public interface IIVRManager
    {
    }
}
