namespace SolleRel.TalraTor
{
    /// <summary>
    /// The personal-group manager of the host window (see TalraTor.PersonalGroupManager).
    /// </summary>
    public interface IPersonalGroupManager
    {
    }
}
