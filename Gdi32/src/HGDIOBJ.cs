using System;


namespace Gdi32 {
    /// <summary>
    /// A handle to a GDI object. HDC and HBITMAP derive from it; FromHandle wraps a handle that
    /// GDI hands back, such as the bitmap a SelectObject call replaced.
    /// </summary>
    public class HGDIOBJ : IDisposable {
        public delegate void DisposeDelegate(HGDIOBJ sender);

        /// <summary>
        /// Raised while the handle is still valid, so that a DC can select its original bitmap
        /// back before this object is deleted.
        /// </summary>
        public event DisposeDelegate OnDispose;

        private IntPtr handle;
        private bool disposed;

        protected HGDIOBJ() {}

        public static HGDIOBJ FromHandle(IntPtr handle) {
            HGDIOBJ res = new HGDIOBJ();
            res.handle = handle;
            return res;
        }

        public IntPtr Handle {
            get { return handle; }
            protected set { handle = value; }
        }

        public bool Disposed {
            get { return disposed; }
            protected set { disposed = value; }
        }

        /// <summary>
        /// GDI refuses to delete a bitmap that is still selected into a DC, so the listeners are
        /// told first and DeleteObject comes after them.
        /// </summary>
        public virtual void Dispose() {
            if (OnDispose != null) {
                OnDispose(this);
            }
            if (handle != IntPtr.Zero) {
                NativeFunctions.DeleteObject(handle);
            }
            handle = IntPtr.Zero;
            disposed = true;
        }
    }
}
