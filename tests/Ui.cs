using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

// The forms share one message loop and the root album's folder, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the program's windows as a user would: answers dialogs, waits for workers, finds
    /// controls by name, and writes the photos the tests use.
    /// </summary>
    internal static class Ui
    {
        /// <summary>
        /// Runs act on the next shown form whose type is named typeName, on that form's own thread
        /// (a modal dialog shown by a worker runs its own message loop).
        /// </summary>
        public static void Answer(string typeName, Action<Form> act)
        {
            EventHandler idle = null;
            idle = delegate
            {
                foreach (Form f in Application.OpenForms)
                {
                    if (f.GetType().Name == typeName && f.Visible && f.IsHandleCreated)
                    {
                        Application.Idle -= idle;
                        f.BeginInvoke(act, f);
                        return;
                    }
                }
            };
            Application.Idle += idle;
        }

        public static void WaitUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            Assert.True(done());
        }

        public static T Find<T>(Control c, string name) where T : Control
        {
            return (T)c.Controls.Find(name, true)[0];
        }

        public static string TempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "vpo-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static string WritePhoto(string path, int width, int height, Color color)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (Bitmap bmp = new Bitmap(width, height))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(color);
                }
                bmp.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return path;
        }
    }
}
