using System.IO;

namespace TalroRio.Static
{
    public static class Security
    {
        // Clears read-only, hidden and system attributes so the launcher can read and replace the file.
        public static void RemoveSecurity(string path)
        {
            File.SetAttributes(path, FileAttributes.Normal);
        }
    }
}
