/*
 * A point counts as visible when any screen's working area, which excludes taskbars, contains it;
 * right and bottom edges count as outside.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Drawing;
    using System.Windows.Forms;
    using System.Linq;

    public class ScreenValidator : IScreenValidator
    {
        public bool IsVisible(Point location)
        {
            return Screen.AllScreens.Any(screen => screen.WorkingArea.Contains(location));
        }
    }
}
