using System.Collections.Generic;

namespace Imps.Utils
{
    /// <summary>
    /// An ordered list of items, read by index.
    /// </summary>
    public class ListCollection<T> : List<T>
    {
    }
}
