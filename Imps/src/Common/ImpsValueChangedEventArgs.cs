/*
 * Event arguments carrying the old and new value of a changed item, fixed at construction and
 * exposed read-only.
 */
using System;

namespace Imps.Common
{
    public class ImpsValueChangedEventArgs<T> : EventArgs
    {
        private readonly T _old;
        private readonly T _new;

        public T OldValue
        {
            get { return _old; }
        }

        public T NewValue
        {
            get { return _new; }
        }

        public ImpsValueChangedEventArgs(T oldValue, T newValue)
        {
            _old = oldValue;
            _new = newValue;
        }

    }
}
