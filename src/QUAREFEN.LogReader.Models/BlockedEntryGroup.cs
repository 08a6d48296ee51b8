/*
 * Groups blocked-connection entries under one closed node whose title counts its children and is
 * rebuilt on every change to them, so three children give '3 blocked connections'.
 */
namespace QUAREFEN.LogReader.Models
{
    using System.Collections.Generic;

    internal class BlockedEntryGroup : RootEntry
    {
        public BlockedEntryGroup(Entry parent) : base(parent, true)
        {
            this.IsClosed = true;
            RefreshTitle();

            this.Entries.CollectionChanged += (sender, args) => this.RefreshTitle();
        }

        protected override string CreateTitle(List<TitledEntry> titleEntries)
        {
            return this.Entries.Count + " blocked connections";
        }
    }
}
