/*
 * Describes data holding an optional proposed value that can be removed.
 */
namespace Imps.Client.Core
{
    public interface IDataCanProposed
    {
        bool HasProposedValue { get; }
        void RemoveProposedValue();
        object ProposedValue { get; }
    }
}
