/*
 * Contract for effect records in a WDB file and its backup: get paths, make a backup, list record
 * names, delete or restore named sections, and restore the whole file from the backup. Every
 * method's client path defaults to null.
 */
using System.Collections.Generic;

namespace TalroRio.Horizon.Domain.Interfaces.Wdb
{
    public interface IWdbEffectsService
    {
        string GetWdbPath(string clientPath = null);
        string GetWdbBackupPath(string clientPath = null);
        bool EnsureBackup(string clientPath = null);
        IReadOnlyList<string> GetCurrentRecordNames(string clientPath = null);
        IReadOnlyList<string> GetBackupRecordNames(string clientPath = null);
        int DeleteEffects(IEnumerable<string> sectionNames, string clientPath = null);
        int RestoreEffects(IEnumerable<string> sectionNames, string clientPath = null);
        bool RestoreFromBackup(string clientPath = null);
    }
}
