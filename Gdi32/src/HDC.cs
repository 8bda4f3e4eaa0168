/*
 * Wraps a GDI device context that comes either from a window through GetDC or from a new memory DC
 * with an HBITMAP selected into it. Both factories set the same stretch mode on the handle. A
 * memory DC keeps the handle of the bitmap it held first and hooks the selected bitmap's
 * OnDispose, so that first bitmap is put back when the selected one goes away. The blit methods
 * copy from another HDC with SourceCopy.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;


namespace Gdi32 {
    /// <summary>
    /// Wraps either a window DC or a memory DC. windowDC marks the window kind, including the
    /// screen DC of a zero hWnd, and selects ReleaseDC over DeleteDC on disposal.
    /// </summary>
    public sealed class HDC : HGDIOBJ, IDisposable {
        /// <summary>
        /// Kept only so ReleaseDC gets the same window handle that GetDC was called with.
        /// </summary>
        private IntPtr hWnd;
        private bool windowDC;
        /// <summary>
        /// Handle of the bitmap the memory DC held before its first selection. It stays zero for
        /// window DCs, so disposal skips the reselect.
        /// </summary>
        private IntPtr oldBmp;
        /// <summary>
        /// The bitmap whose OnDispose handler is currently hooked; SelectBitmap replaces it.
        /// </summary>
        private HGDIOBJ selBmp;

        private HDC() {}

        public static HDC FromHWnd(IntPtr hwnd) {
            HDC res = new HDC();
            res.Handle = NativeFunctions.GetDC(hwnd);
            res.hWnd = hwnd;
            res.windowDC = true;

            NativeFunctions.SetStretchBltMode(res.Handle, 3);

            return res;
        }

        public static HDC FromBitmap(HBITMAP hBitmap) {
            HDC res = new HDC();

            res.Handle = Gdi32.NativeFunctions.CreateCompatibleDC(IntPtr.Zero);

            // SelectObject returns the object that was in the DC before, here the fresh DC's own
            // bitmap. That is the handle later put back.
            res.oldBmp = res.SelectBitmap (hBitmap).Handle;

            NativeFunctions.SetStretchBltMode(res.Handle, 3);
            res.selBmp = hBitmap;

            return res;
        }

        ~HDC() {
            Dispose(false);
        }

        private void Dispose(bool disposing){
            if (Handle != IntPtr.Zero) {
                if (windowDC) { //window DC
                    NativeFunctions.ReleaseDC (hWnd, Handle);
                    hWnd = IntPtr.Zero;
                } else {
                    // The original bitmap is selected back before DeleteDC, so the caller's bitmap
                    // is no longer selected in the deleted DC.
                    if (oldBmp != IntPtr.Zero) {
                        NativeFunctions.SelectObject (Handle, oldBmp);
                    }
                    NativeFunctions.DeleteDC (Handle);
                }

            }
            // The handler is removed so that disposing the bitmap later does not call SelectObject
            // on this DC's released handle.
            if (selBmp != null) {
                selBmp.OnDispose -= new HGDIOBJ.DisposeDelegate(selBmp_OnDispose);
            }
            selBmp = null;
            Handle = IntPtr.Zero;
            Disposed = true;
            if(disposing) {
                GC.SuppressFinalize(this);
            }
        }

        public HGDIOBJ SelectBitmap(HGDIOBJ hgdiobj) {
            HGDIOBJ old = HGDIOBJ.FromHandle(Gdi32.NativeFunctions.SelectObject(Handle, hgdiobj.Handle));
            if (selBmp != null) {
                selBmp.OnDispose -= new HGDIOBJ.DisposeDelegate(selBmp_OnDispose);
            }
            selBmp = hgdiobj;
            // When the selected bitmap is disposed, the original bitmap is selected back into this
            // DC; the bitmap selected before it no longer does that.
            selBmp.OnDispose += new HGDIOBJ.DisposeDelegate(selBmp_OnDispose);
            return old;
        }

        void selBmp_OnDispose(HGDIOBJ sender)
        {
            NativeFunctions.SelectObject(Handle, oldBmp);
        }

        public void StretchBlt(HDC hdcSrc, int srcX, int srcY, int srcWidth, int srcHeight,
                                        int destX, int destY, int destWidth, int destHeight) {

            NativeFunctions.StretchBlt(Handle, destX, destY, destWidth, destHeight,
                            hdcSrc.Handle, srcX, srcY, srcWidth, srcHeight, (UInt32)CopyPixelOperation.SourceCopy);

        }

        /// <summary>
        /// This overload takes dest before source, while the int overload takes source coordinates
        /// first.
        /// </summary>
        public void StretchBlt(HDC hdcSrc, Rectangle dest, Rectangle source) {
            StretchBlt(hdcSrc, source.Left, source.Top, source.Width, source.Height, dest.Left, dest.Top, dest.Width, dest.Height);
        }

        public void BitBlt(HDC hdcSrc, Rectangle dest, int srcX, int srcY) {
            BitBlt(hdcSrc, dest.Left, dest.Top, dest.Width, dest.Height, srcX, srcY);
        }

        /// <summary>
        /// BitBlt does not scale; the source area has the same width and height as the destination.
        /// </summary>
        public void BitBlt(HDC hdcSrc, int destX, int destY, int destWidth, int destHeight, int srcX, int srcY) {
            NativeFunctions.BitBlt(Handle, destX, destY, destWidth, destHeight, hdcSrc.Handle, srcX, srcY, (UInt32)CopyPixelOperation.SourceCopy);
        }

        public override void Dispose(){
            Dispose(true);
        }
    }
}
