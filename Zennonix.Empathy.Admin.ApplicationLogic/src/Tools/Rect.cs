/*
 * Four int edges laid out in order with 4-byte packing, matching an unmanaged rectangle structure
 * for interop.
 */
using System.Runtime.InteropServices;

namespace Zennonix.Empathy.Admin.ApplicationLogic.Tools
{
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
