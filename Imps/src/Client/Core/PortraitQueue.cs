using System.Collections.Generic;

namespace Imps.Client.Core
{
    /// <summary>
    /// Portraits waiting to be downloaded. The highest priority comes out first, and among equal
    /// priorities the earliest queued. A personal info is queued once; queuing it again only
    /// raises its priority. Callers lock SyncObj around each use.
    /// </summary>
    public class PortraitQueue
    {
        private List<PortraitQueueItem> _items = new List<PortraitQueueItem>();
        private object _syncObj = new object();

        public object SyncObj
        {
            get { return _syncObj; }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public void Enqueue(PersonalInfoBase personalInfo, int priority)
        {
            if (personalInfo == null)
                return;

            foreach (PortraitQueueItem queued in _items)
            {
                if (queued.PersonalInfo == personalInfo)
                {
                    if (priority > queued.Priority)
                    {
                        _items.Remove(queued);
                        InsertByPriority(new PortraitQueueItem(personalInfo, priority));
                    }
                    return;
                }
            }
            InsertByPriority(new PortraitQueueItem(personalInfo, priority));
        }

        /// <summary>
        /// Returns null when the queue is empty.
        /// </summary>
        public PortraitQueueItem Dequeue()
        {
            if (_items.Count == 0)
                return null;
            PortraitQueueItem item = _items[0];
            _items.RemoveAt(0);
            return item;
        }

        public void Clear()
        {
            _items.Clear();
        }

        private void InsertByPriority(PortraitQueueItem item)
        {
            int index = 0;
            while (index < _items.Count && _items[index].Priority >= item.Priority)
            {
                index++;
            }
            _items.Insert(index, item);
        }
    }
}
