/*
 * Generic event data carrying a single value, fixed at construction.
 */
using System;

namespace Zennonix.Empathy.Admin.Framework
{
	public class EventArgs<T> : EventArgs
	{
		public T Value { get; private set; }

		public EventArgs(T value)
		{
			this.Value = value;
		}
	}
}
