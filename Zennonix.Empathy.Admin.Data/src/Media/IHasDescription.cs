/*
 * Contract for any object that exposes a settable Description string.
 */
using System;

namespace Zennonix.Empathy.Admin.Data.Media
{
    public interface IHasDescription
    {
        String Description { get; set; }
    }
}
