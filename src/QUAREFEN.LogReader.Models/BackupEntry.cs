/*
 * Recognises the start of a mail-server backup in parsed log lines and builds an entry that
 * expects the following backup lines in the order registered below.
 */
namespace QUAREFEN.LogReader.Models
{
    using System;

    internal class BackupEntry : RootEntry
    {
        public BackupEntry(Entry parent, Line line) : base(parent, true)
        {
            // The StartBackup line that triggered creation is stored as the first child, ahead of
            // any of the expected follow-up lines.
            this.Entries.Add(new UndefinedEntry(this, line));
            
            this.Next.Require(l => l.StartsWith("Adding task BackupTask to work queue Maintenance queue"));
            this.Next.Require(l => l.StartsWith("BackupManager::~StartBackup"));
            this.Next.Require(l => l.StartsWith("Executing task BackupTask in work queue Maintenance queue"));
            // Repeat wraps this step, so any number of database-read lines may sit between task
            // execution and backup completion.
            this.Next.Repeat(x => x.Require(l => l.StartsWith("Reading messages from database")));
            this.Next.Require(l => l.StartsWith("BackupManager::OnBackupCompleted"));
            this.Next.Require(l => l.StartsWith("BackupManager::~OnBackupCompleted"));

            this.Summarizeable.Success("Backup");
        }
    }

    internal static class BackupEntryExtension
    {
        public static CreatableResult Backup(this Line line)
        {
            // Only a message beginning with the StartBackup marker opens a backup; any other line
            // gives a failed result, so the reader goes on to its next entry point.
            if (line.Message.StartsWith("BackupManager::StartBackup"))
            {
                return CreatableResult.True(p => new BackupEntry(p, line), true, true);
            }

            return CreatableResult.False();
        }
    }
}
