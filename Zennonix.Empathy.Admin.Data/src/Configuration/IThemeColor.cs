/*
 * Theme color entry whose original value is fixed, while the new value, name and status are
 * settable.
 */
using System;

namespace Zennonix.Empathy.Admin.Data.Configuration
{
    public interface IThemeColor
    {
        int OriginalColor { get; }
        int NewColor { get; set; }
        String Name { get; set; }
        String Status { get; set; }
    }
}
