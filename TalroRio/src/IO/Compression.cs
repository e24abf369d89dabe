using System;
using System.Diagnostics;
using TalroRio.Core;

namespace TalroRio.IO
{
    public static class Compression
    {
        // Extracts a .7z archive into folder with 7-Zip's 7z.exe (beside the launcher or on PATH); a failure goes to the log.
        public static bool Decompress(string archive, string folder)
        {
            try
            {
                using var p = Process.Start(new ProcessStartInfo("7z.exe", $"x \"{archive}\" -o\"{folder}\" -y") { UseShellExecute = false, CreateNoWindow = true })!;
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception($"7-Zip exit code {p.ExitCode} for {archive}");
                return true;
            }
            catch (Exception x)
            {
                ExceptionManager.LogException(x);
                return false;
            }
        }
    }
}
