/*
 * Backup management contract: list, create, restore with a merge option, import from raw bytes and
 * delete backups, plus a BackupRemoved event carrying the removed identifier.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ValtaVik.Services.Backup
{
    public delegate void BackupRemoved(BackupIdentifier backupIdentifier);

    public interface IBackupService
    {
        event BackupRemoved BackupRemoved;

        IEnumerable<BackupIdentifier> GetAvailableBackups();

        Task<BackupIdentifier> CreateBackup();
        Task RestoreBackup(BackupIdentifier backupIdentifier, bool merge);

        BackupIdentifier ImportBackup(byte[] content);
        void DeleteBackup(BackupIdentifier backupIdentifier);
    }
}
