namespace SolleRel.TalraTor
{
    /// <summary>
    /// The message history of the host window (see TalraTor.MessageHistoryManager).
    /// </summary>
    public interface IMessageHistoryManager
    {
    }
}
