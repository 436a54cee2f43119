namespace Imps.Client.Core
{
    /// <summary>
    /// The conversation options that instant messages read.
    /// </summary>
    public interface IMConversationSetting
    {
        ProposedData<bool> ShowTimestampEveryMsg { get; }
    }
}
