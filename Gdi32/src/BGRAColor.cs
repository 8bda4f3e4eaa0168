using System;
using System.Runtime.InteropServices;


namespace Gdi32 {
    /// <summary>
    /// One pixel of a 32-bit DIB: blue, green, red, then alpha.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct BGRAColor {
        public byte b;
        public byte g;
        public byte r;
        public byte a;
    }
}
