/*
 * Minimal identity contract with a read-only Id and a settable Name and Description; IMediaItem
 * extends it.
 */
using System;

namespace Zennonix.Empathy.Admin.Data
{
	public interface IEmpathyObject
	{
        Int32 Id { get; }
        String Name { get; set; }
        String Description { get; set; }
	}
}
