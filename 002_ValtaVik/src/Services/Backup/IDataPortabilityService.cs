/*
 * File export and import of backups, with import optionally merging, plus identifier lookup from a
 * path or raw content.
 */
using System.Threading.Tasks;

namespace ValtaVik.Services.Backup
{
    public interface IDataPortabilityService
    {
        Task<BackupIdentifier> ExportToFile(string filePath);
        Task ImportFromFile(string filePath, bool merge);

        BackupIdentifier GetBackupIdentifierFromPath(string filePath);
        BackupIdentifier GetBackupIdentifierFromContent(byte[] content);
    }
}
