/*
 * Keeps a process-wide list of tick handlers driven by an external caller invoking OnTick, each
 * handler firing on its own interval. Register adds or updates a handler under a lock on the
 * shared list and keeps it sorted by priority; a host component can be tracked so that its
 * Disposed event unregisters the handlers registered with it. OnTick snapshots the list and calls
 * handlers in sorted order, and stops calling them for the rest of a pass once it has run over a
 * second.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace Imps.Utils
{
	public static class GlobalTimer
	{
		private static List<TickHandler> _handlers;

		private static List<TickHandler> Handlers
		{
			get
			{
				return _handlers;
			}
		}

		private static Dictionary<IComponent, List<EventHandler>> _hosts;

		private static Dictionary<IComponent, List<EventHandler>> Hosts
		{
			get
			{
				return _hosts;
			}
		}

		static GlobalTimer()
		{
			_handlers = new List<TickHandler>();
			_hosts = new Dictionary<IComponent,List<EventHandler>>();
		}


		/// <summary>
		/// Interval means two things: for Highest priority it is stored multiplied by 100 and
		/// compared with elapsed Environment.TickCount milliseconds, Counter holding the time of
		/// the last call; otherwise it counts OnTick calls, with Counter counting up from 1.
		/// </summary>
		private class TickHandler : IComparable<TickHandler>
		{
			private EventHandler _handler;

			public EventHandler Handler
			{
				get
				{
					return _handler;
				}
			}

			private int _interval;

			public int Interval
			{
				get
				{
					if (Priority == TimerHandlerPriority.Highest)
					{
						return _interval / 100;
					}
					return _interval;
				}
				set
				{
					if (Priority == TimerHandlerPriority.Highest)
					{
						_interval = value * 100;
						_counter = System.Environment.TickCount;
					}
					else
					{
						_interval = value;
						_counter = 1;
					}
				}
			}

			private int _counter;

			internal int Counter
			{
				get
				{
					return _counter;
				}
				set
				{
					_counter = value;
				}
			}

			private TimerHandlerPriority _priority;

			public TimerHandlerPriority Priority
			{
				get
				{
					return _priority;
				}
				set
				{
					if (_priority == value)
					{
						return;
					}
					TimerHandlerPriority oldPriority = _priority;
					// Leaving Highest converts stored milliseconds back to a call count and
					// restarts counting at 1; any other change multiplies by 100 and stamps the
					// current tick count as the last call time.
					if (oldPriority == TimerHandlerPriority.Highest)
					{
						_interval /= 100;
						_counter = 1;
					}
					else
					{
						_interval *= 100;
						_counter = System.Environment.TickCount;
					}
					_priority = value;
				}
			}

			public TickHandler(EventHandler handler, int interval, TimerHandlerPriority priority)
			{
				_handler = handler;
				_priority = priority;
				if (priority == TimerHandlerPriority.Highest)
				{
					_interval = interval * 100;
					_counter = System.Environment.TickCount;
				}
				else
				{
					_interval = interval;
					_counter = 1;
				}
			}

			internal void OnTick(object sender, EventArgs e)
			{
				if (_handler == null)
				{
					return;
				}
				if (Priority == TimerHandlerPriority.Highest)
				{
					int tick = System.Environment.TickCount;
					// With interval 5 the stored value is 500, so the handler runs once 500 ms
					// have passed since its last run; the subtraction still gives elapsed time
					// across a TickCount wrap in unchecked arithmetic.
					if ((tick - _counter) >= _interval)
					{
						_handler(sender, e);
						_counter = tick;
					}
				}
				else
				{
					// With interval 3, Counter goes 1, 2, 3 over successive calls and the handler
					// runs on the third before Counter resets to 1; interval 1 fires on every
					// call.
					if (_counter >= _interval)
					{
						_counter = 1;
						_handler(sender, e);
					}
					else
					{
						++_counter;
					}
				}
			}

			public int CompareTo(TickHandler other)
			{
				// Subtracting this priority from the other's sorts larger numeric priority values
				// first, which is the order OnTick calls handlers in.
				return ((int)other.Priority) - ((int)Priority);
			}
		}

		#region Public methods
		public static void Register(EventHandler handler)
		{
			Register(handler, null, 1);
		}

		public static void Register(EventHandler handler, IComponent host)
		{
			Register(handler, host, 1);
		}

		public static void Register(EventHandler handler, int interval)
		{
			Register(handler, null, interval);
		}

		public static void Register(EventHandler handler, IComponent host, int interval)
		{
			Register(handler, host, interval, TimerHandlerPriority.Normal);
		}

		public static void Register(EventHandler handler, int interval, TimerHandlerPriority priority)
		{
			Register(handler, null, interval, priority);
		}

		public static void Register(EventHandler handler, IComponent host, int interval, TimerHandlerPriority priority)
		{
			if (interval < 1)
			{
				throw new ArgumentOutOfRangeException("interval");
			}
			Monitor.Enter(Handlers);
			try
			{
				bool sorted = true;

				// An existing handler is updated in place: Interval is set while the old priority
				// still applies, then the Priority setter rescales it; the list is resorted only
				// if the priority changed or a handler was added.
				int handlerIdx = FindHandler(handler);
				if (handlerIdx >= 0)
				{
					TickHandler tickHandler = Handlers[handlerIdx];
					tickHandler.Interval = interval;
					sorted = tickHandler.Priority != priority;
					tickHandler.Priority = priority;
				}
				else
				{
					Handlers.Add(new TickHandler(handler, interval, priority));
				}

				if (sorted)
				{
					Handlers.Sort();
				}

				if (host != null)
				{
					List<EventHandler> handlerList;
					if (Hosts.ContainsKey(host))
					{
						handlerList = Hosts[host];
					}
					else
					{
						handlerList = new List<EventHandler>();
						Hosts.Add(host, handlerList);
						// Disposed is subscribed only the first time a host is seen, so one
						// disposal unregisters all handlers listed for it.
						host.Disposed += new EventHandler(host_Disposed);
					}
					handlerList.Add(handler);
				}
			}
			finally
			{
				Monitor.Exit(Handlers);
			}
		}

		private static void host_Disposed(object sender, EventArgs e)
		{
			try
			{
				Unregister((IComponent)sender);
			}
			catch
			{
			}
		}

		public static void Unregister(EventHandler handler)
		{
			Monitor.Enter(Handlers);
			try
			{
				int handlerIdx = FindHandler(handler);
				if (handlerIdx >= 0)
				{
					Handlers.RemoveAt(handlerIdx);
				}
			}
			finally
			{
				Monitor.Exit(Handlers);
			}
		}

		public static void Unregister(IComponent host)
		{
			Monitor.Enter(Handlers);
			try
			{
				if (Hosts.ContainsKey(host))
				{
					List<EventHandler> handlerList = Hosts[host];
					foreach (EventHandler h in handlerList)
					{
						Unregister(h);
					}
					Hosts.Remove(host);
				}
			}
			finally
			{
				Monitor.Exit(Handlers);
			}
		}

		private static int FindHandler(EventHandler handler)
		{
			Monitor.Enter(Handlers);
			try
			{
				for (int i = 0; i < Handlers.Count; i++)
				{
					TickHandler tick = Handlers[i];
					if (tick.Handler == handler)
					{
						return i;
					}
				}
				return -1;
			}
			finally
			{
				Monitor.Exit(Handlers);
			}
		}

		public static bool IsHandlerRegistered(EventHandler handler)
		{
			return FindHandler(handler) >= 0;
		}

		public static void OnTick(object sender, EventArgs e)
		{
			int startTicket = Environment.TickCount;
			bool loadTooBusy = false;
			TickHandler[] handlers;
			Monitor.Enter(Handlers);
			try
			{
				// Handlers run on a copy, so callbacks may register or unregister timers without
				// the lock being held.
				handlers = Handlers.ToArray();
			}
			finally
			{
				Monitor.Exit(Handlers);
			}
			foreach (TickHandler h in handlers)
			{
				// Once the pass is overloaded, the remaining handlers are not called but their
				// Counter is advanced by one; for Highest ones this shifts the stored timestamp by
				// one millisecond.
				if (loadTooBusy)
				{
					h.Counter++;
				}
				else
				{
					try
					{
						h.OnTick(sender, e);
					}
					catch (Exception ex)
					{
						Trace.WriteLine(ex.ToString());
					}
					// Only a non-Highest handler finishing more than 1000 ms after the pass began
					// marks it overloaded.
					if ((Environment.TickCount - startTicket) > 1000 &&
						h.Priority != TimerHandlerPriority.Highest)
					{
						loadTooBusy = true;
					}
				}
			}
		}
		#endregion
	}
}
