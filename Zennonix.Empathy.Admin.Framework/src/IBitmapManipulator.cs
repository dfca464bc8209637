/*
 * Produces a recolored copy of a bitmap from a map of source colors to target colors.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Collections.Generic;
    using System.Drawing;

    public interface IBitmapManipulator
    {
        Bitmap ChangeColors(Bitmap bitmap, IDictionary<int, int> colorMap);
    }
}
