/*
 * Exposes user32's MessageBeep to managed code through P/Invoke.
 */
using System.Runtime.InteropServices;

namespace VirtualPhotoOrganizer.Util
{
    internal class WinAPI
    {
        [DllImport("user32.dll")]
        public static extern bool MessageBeep(uint uType);
    }
}
