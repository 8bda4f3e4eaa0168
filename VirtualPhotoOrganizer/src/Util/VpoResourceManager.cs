using System.Resources;

namespace VirtualPhotoOrganizer.Util
{
    /// <summary>
    /// Hands out the program's texts from its one string table, Strings.resx.
    /// </summary>
    internal class VpoResourceManager
    {
        private static ResourceManager Rm = new ResourceManager("VirtualPhotoOrganizer.Strings", typeof(VpoResourceManager).Assembly);

        public static string GetString(string key)
        {
            return Rm.GetString(key);
        }
    }
}
