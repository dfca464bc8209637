/*
 * Marker attribute for classes only; it carries no data.
 */
using System;

namespace SoldeNex.Net.Core
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class DisableDebugAttribute : Attribute
	{
		public DisableDebugAttribute()
		{}
	}
}
