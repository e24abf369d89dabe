/*
 * Contract for shadow zip files tied to a client path: list them, extract one or all to temporary
 * locations, apply one, check which one is active, and clean up temporary copies.
 */
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces.Launcher
{
    public interface IShadowFileService
    {
        string GetShadowDirectory(string clientPath);
        string GetActiveShadowPath(string clientPath);
        IReadOnlyList<string> GetAvailableShadowZips(string clientPath);
        string ExtractShadowToTemp(string zipFilePath);
        IReadOnlyDictionary<string, string> ExtractAllShadowsToTemp(string clientPath);
        bool ApplyShadow(string clientPath, string zipFilePath);
        bool IsActiveShadow(string clientPath, string zipFilePath);
        void CleanupTempShadows();
    }
}
