/*
 * Builds an entry's title by joining the titles of its titled children that are not summarized.
 * When autoCombine is on, it subscribes to each titled child as the child is added, and any
 * property change on such a child rebuilds the title. After each rebuild the expanded state
 * follows the children: the entry expands if any included child is expanded, and otherwise
 * collapses unless an IncompleteEntry child holds it open.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace QUAREFEN.LogReader.Models
{
    public abstract class CombinedTitleEntry : TitledEntry
    {
        protected CombinedTitleEntry(Entry parent, bool autoCombine = true) : base(parent)
        {
            if (autoCombine)
                Entries.CollectionChanged += OnEntriesCollectionChanged;
        }

        void OnEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            if (args.NewItems != null)
            {
                List<TitledEntry> added = args.NewItems.OfType<TitledEntry>().ToList();
                if (added.Count > 0)
                {
                    // The subscription reacts to every property of the child, not only Title, so
                    // each change triggers a full rebuild.
                    added.ForEach(x => x.PropertyChanged += OnTitleEntryPropertyChanged);
                    RefreshTitle();
                }
            }
            if (args.OldItems != null && args.OldItems.OfType<TitledEntry>().Any())
                throw new NotImplementedException();
        }

        void OnTitleEntryPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            RefreshTitle();
        }

        protected void RefreshTitle()
        {
            // Summarized children are left out of both the title and the expansion check. Example:
            // a summarized child "A" and a plain child "B" give the title "B".
            List<TitledEntry> list = Entries.OfType<TitledEntry>().Where(x => !x.IsSummarized).ToList();
            Title = CreateTitle(list);
            if (list.Any(x => x.IsExpanded))
                IsExpanded = true;
            else Collapse();
        }

        /// <summary>
        /// Example: titles "Start" and "Stop" give "Start, Stop". An empty list gives an empty
        /// string.
        /// </summary>
        protected virtual string CreateTitle(List<TitledEntry> titleEntries)
        {
            return string.Join(", ", titleEntries.Select(x => x.Title));
        }

        void Collapse()
        {
            // An IncompleteEntry child keeps this entry expanded even when no included child is
            // expanded.
            if (Entries.OfType<IncompleteEntry>().Any())
                return;
            IsExpanded = false;
        }
    }
}
