/*
 * Counts down a fixed number of ReceiveMessage calls under a lock and raises AllMessagesReceived,
 * still inside the lock, once the counter reaches zero. Reset restores the count and stores an
 * optional context.
 */
using System;

namespace Imps.Client.Core
{
	public class LightMultiMessageReceiver
	{
		int _num;
		int _counter;
		object _context;

		public event EventHandler AllMessagesReceived;
	
		public LightMultiMessageReceiver(int num) 
		{
			this._num = num;
			Reset();
		}

		public object Context
		{
			get
			{
				return _context;
			}
		}

		public void Reset()
		{
			Reset(null);
		}

		public void Reset(object context)
		{
			lock(this)
			{
				_counter = _num;
				_context = context;
			}
		}

		public void ReceiveMessage()
		{
			lock(this)
			{
				// With num 3, the event fires on the third call and again on every later call
				// until Reset.
				if((--_counter) <= 0)
				{
					OnAllMessagesReceived(EventArgs.Empty);
				}
			}
		}

		protected void OnAllMessagesReceived(EventArgs e)
		{
			if(AllMessagesReceived != null)
			{
				AllMessagesReceived(this, e);
			}
		}
	}
}
