/*
 * Declares the Win32 calls this library makes into gdi32, user32 and kernel32 as P/Invoke
 * signatures, together with the BITMAPINFOHEADER layout that CreateDIBSection takes. The class
 * holds only static members and cannot be instantiated, so callers use it as NativeFunctions.X and
 * pass raw IntPtr handles.
 */
using System;
using System.Runtime.InteropServices;


namespace Gdi32 {
    /// <summary>
    /// The Win32 functions used by HDC and HBITMAP.
    /// </summary>
    public sealed class NativeFunctions {
        /// <summary>
        /// The private constructor keeps the class from being instantiated.
        /// </summary>
        private NativeFunctions() {}

        /// <summary>
        /// Sequential layout keeps the fields in declared order, which matches the Win32 header;
        /// biSize must hold the struct's own size (40 bytes) for GDI to accept it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct BITMAPINFOHEADER {
            public int biSize;
            public int biWidth;
            /// <summary>
            /// A positive height gives a bottom-up DIB whose first row in memory is the bottom row;
            /// a negative one gives a top-down DIB.
            /// </summary>
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            public int biCompression;
            public int biSizeImage;
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        #region gdi32

        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateCompatibleDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteDC(IntPtr hdc);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("gdi32.dll")]
        public static extern bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth, int nHeight,
                                         IntPtr hdcSrc, int nXSrc, int nYSrc, uint dwRop);

        [DllImport("gdi32.dll")]
        public static extern bool StretchBlt(IntPtr hdcDest, int nXOriginDest, int nYOriginDest, int nWidthDest, int nHeightDest,
                                             IntPtr hdcSrc, int nXOriginSrc, int nYOriginSrc, int nWidthSrc, int nHeightSrc, uint dwRop);

        /// <summary>
        /// Returns the previous mode, or 0 on failure; it sets how StretchBlt merges pixels when it
        /// shrinks an image.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int SetStretchBltMode(IntPtr hdc, int iStretchMode);

        /// <summary>
        /// ppvBits receives the pixel memory, which stays valid until the bitmap is deleted.
        /// Passing the header alone, without a colour table, fits formats that need none, such as
        /// 24 and 32 bits.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFOHEADER pbmi, uint iUsage,
                                                     out IntPtr ppvBits, IntPtr hSection, uint dwOffset);

        #endregion

        #region user32

        [DllImport("user32.dll")]
        public static extern IntPtr GetDC(IntPtr hWnd);

        /// <summary>
        /// Each GetDC must be paired with a ReleaseDC that passes the same window handle.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        #endregion

        #region kernel32

        [DllImport("kernel32.dll")]
        public static extern unsafe void RtlMoveMemory(void* dest, void* src, uint length);

        #endregion
    }
}
