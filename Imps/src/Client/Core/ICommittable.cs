/*
 * Declares committing pending changes through an AsyncBizOperation, returning a bool.
 */
namespace Imps.Client.Core
{
    public interface ICommittable
    {
        bool CommitChanges(AsyncBizOperation op);
    }
}
