namespace SolleRel.TalraTor
{
    /// <summary>
    /// The conversations of the SDK (see TalraTor.ConversationManager).
    /// </summary>
    public interface IConversationManager
    {
    }
}
