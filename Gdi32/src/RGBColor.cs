using System;
using System.Runtime.InteropServices;


namespace Gdi32 {
    /// <summary>
    /// One pixel of a 24-bit DIB. The bytes are stored blue first.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct RGBColor {
        public byte b;
        public byte g;
        public byte r;
    }
}
