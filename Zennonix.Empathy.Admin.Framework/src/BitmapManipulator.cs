/*
 * Returns a 24-bit copy of a bitmap in which each pixel whose color is a key of the map is
 * replaced by that key's value; the input bitmap is left untouched.
 */
namespace Zennonix.Empathy.Admin.Framework
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;

    public class BitmapManipulator : IBitmapManipulator
    {
        public Bitmap ChangeColors(Bitmap bitmap, IDictionary<int, int> colorMap)
        {
            var result = new Bitmap(bitmap);
            var lockedBits = result.LockBits(
                new Rectangle(0, 0, result.Width, result.Height),
                ImageLockMode.ReadWrite, PixelFormat.Format24bppRgb);

            var buffer = new byte[result.Width * 3];
            var scan0 = lockedBits.Scan0;

            for (var y = 0; y < result.Height; y++)
            {
                Marshal.Copy(scan0, buffer, 0, buffer.Length);
                for (var index = 0; index < buffer.Length; index += 3)
                {
                    // Pixels are stored blue, green, red, so the bytes 0x10, 0x20, 0x30 give the
                    // key 0x302010; map keys above 0xFFFFFF can never match.
                    var sourceColor = (buffer[index + 2] << 16) + (buffer[index + 1] << 8) + buffer[index];
                    int newColor;
                    if (colorMap.TryGetValue(sourceColor, out newColor))
                    {
                        // Only the low 24 bits of the new color are written; any higher bits are
                        // dropped.
                        buffer[index + 2] = unchecked((byte)(newColor >> 16));
                        buffer[index + 1] = unchecked((byte)(newColor >> 8));
                        buffer[index] = unchecked((byte)newColor);
                    }
                }

                Marshal.Copy(buffer, 0, scan0, buffer.Length);
                // Rows advance by Stride rather than Width * 3 because rows can be padded; only
                // the first Width * 3 bytes of each row are read and written.
                scan0 = new IntPtr(scan0.ToInt64() + lockedBits.Stride);
            }
            result.UnlockBits(lockedBits);

            return result;
        }
    }
}
