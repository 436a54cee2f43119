namespace SolleRel.TalraTor
{
    /// <summary>
    /// The contact manager of the host window (see TalraTor.ContactManager).
    /// </summary>
    public interface IContactManager
    {
    }
}
