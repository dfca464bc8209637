/*
 * Tells whether a screen point lies on a visible screen area.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System.Drawing;

    public interface IScreenValidator
    {
        bool IsVisible(Point location);
    }
}
