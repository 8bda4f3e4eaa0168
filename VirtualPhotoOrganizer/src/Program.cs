/*
 * Enables visual styles and runs MainForm's message loop until that form closes.
 */
using System;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
