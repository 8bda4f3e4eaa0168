using System;
using System.IO;
using System.Windows.Forms;

namespace VirtualPhotoOrganizer.Util
{
    /// <summary>
    /// The program's settings, read from VpoSettings.xml beside the executable.
    /// </summary>
    internal class Settings
    {
        /// <summary>
        /// Seconds each photo of a slideshow is shown.
        /// </summary>
        public int SlideShowInterval;
    }

    internal class XmlHandler
    {
        public static Settings VpoSettings
        {
            get
            {
                TXmlReader reader = new TXmlReader(Application.StartupPath + Path.DirectorySeparatorChar + "VpoSettings.xml");
                Settings s = new Settings();
                s.SlideShowInterval = Int32.Parse(reader.GetString("VpoSettings", 1, "SlideShowInterval", 1, "3"));
                return s;
            }
        }
    }
}
