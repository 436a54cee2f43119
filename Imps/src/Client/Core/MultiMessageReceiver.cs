/*
 * Tracks the arrival of keyed messages, storing each payload by key and counting down two totals:
 * one for critical keys and one for all keys. CriticalMessagesReceived and AllMessagesReceived are
 * raised inside the lock when their counters reach zero. Reset clears the payloads and restores
 * both counts.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Imps.Client.Core
{
	public class MultiMessageReceiver
	{
		IDictionary<string, object> _contexts;
		IList<string> _criticalKeys;
		IList<string> _allKeys;
		int _criticalCount;
		int _allCount;

		public event EventHandler AllMessagesReceived;
		public event EventHandler CriticalMessagesReceived;

		/// <summary>
		/// No critical keys are set here, so CriticalMessagesReceived can never fire for a receiver
		/// built this way.
		/// </summary>
		public MultiMessageReceiver(string[] allKeys) 
		{
			_criticalKeys = new List<string>();
			_allKeys = new List<string>(allKeys);

			_contexts = new SortedDictionary<string, object>();
			_allCount = _allKeys.Count;
			_criticalCount = _criticalKeys.Count;
		}

		public MultiMessageReceiver(string[] criticalKeys, string[] otherKeys) 
		{
			_criticalKeys = new List<string>(criticalKeys);
			_allKeys = new List<string>(criticalKeys);
			
			foreach(string key in otherKeys)
			{
				_allKeys.Add(key);
			}

			_contexts = new SortedDictionary<string, object>();
			_allCount = _allKeys.Count;
			_criticalCount = _criticalKeys.Count;
		}

		public void Reset()
		{
			lock(this)
			{
				_contexts.Clear();
				_allCount = _allKeys.Count;
				_criticalCount = _criticalKeys.Count;
			}
		}

		public object this[string key]
		{
			get
			{
				lock(this)
				{
					return _contexts[key];
				}
			}
		}

		public void ReceiveMessage(string key, object data)
		{
			lock(this)
			{
				// Add throws on a key already received since the last Reset, before any counter
				// changes. The all-keys counter drops for every key received, even one that is not
				// in the key lists.
				_contexts.Add(key, data);

				if(_criticalKeys.Contains(key))
				{
					if((--_criticalCount) <= 0)
					{
						OnCriticalMessagesReceived(EventArgs.Empty);
					}
				}

				// Reaching the overall total raises AllMessagesReceived.
				if((--_allCount) <= 0)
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

		protected void OnCriticalMessagesReceived(EventArgs e)
		{
			if(CriticalMessagesReceived != null)
			{
				CriticalMessagesReceived(this, e);
			}
		}
	}
}
