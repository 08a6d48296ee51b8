/*
 * Models log structure as a tree in which each entry decides whether it takes the next line.
 * IsNext offers a line to open children first, then to the entry's Next queue, then to its
 * OutOfOrder queue. A successful CreatableResult builds the new entry with this entry as parent,
 * places it in Entries or in the root list's PendingEntries, and then runs its finish callback.
 * EntryList is the top of the tree. It tries its pending entries before the tree and its
 * post-processing entries after it.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace QUAREFEN.LogReader.Models
{
    /// <summary>
    /// Result of testing a line against one rule. Success says whether the rule matched; a match
    /// also carries the factory for the new entry and tells IsNext where to put it.
    /// </summary>
    public class CreatableResult : DecisionResult
    {
        readonly Func<Entry, Entry> createAction;
        Action<Entry> successAction;
        Action finishAction;

        public bool AddToParent { get; }
        public bool Pending { get; }

        CreatableResult(bool success, Func<Entry, Entry> createAction = null, bool addToParent = true, bool pending = true)
        {
            Success = success;
            this.createAction = createAction;
            AddToParent = addToParent;
            Pending = pending;
        }

        /// <summary>
        /// Runs the factory and then the success callback with the new entry, before IsNext places
        /// it. Throws on a failed result.
        /// </summary>
        public Entry Create(Entry parent)
        {
            if (!Success)
                throw new InvalidOperationException();

            Entry entry = createAction(parent);
            successAction?.Invoke(entry);
            return entry;
        }

        public static CreatableResult False()
        {
            return new CreatableResult(false);
        }

        /// <summary>
        /// addToParent puts the entry into the parent's Entries. Otherwise pending puts it into the
        /// root list's PendingEntries. With both false, as in the default closed result, the entry
        /// is placed nowhere.
        /// </summary>
        public static CreatableResult True(Func<Entry, Entry> createAction, bool addToParent = true, bool pending = true)
        {
            if (createAction == null)
                throw new ArgumentNullException(nameof(createAction));
            return new CreatableResult(true, createAction, addToParent, pending);
        }

        /// <summary>
        /// Only one action is kept. A second call replaces the first rather than adding to it.
        /// </summary>
        public CreatableResult OnSuccess(Action<Entry> action)
        {
            successAction = action;
            return this;
        }

        public CreatableResult OnFinish(Action action)
        {
            finishAction = action;
            return this;
        }

        public void Finish()
        {
            finishAction?.Invoke();
        }
    }

    public abstract class Entry : NotificationObject
    {
        /// <summary>
        /// Set after the first out-of-order match. Only from then on does a non-empty OutOfOrder
        /// queue keep the entry open.
        /// </summary>
        bool isOutOfOrder;

        protected DecisionQueue<Line, CreatableResult> Next { get; }
        protected DecisionQueue<Line, CreatableResult> OutOfOrder { get; }
        protected bool IsClosed { get; set; }

        public bool IsOpen
        {
            get
            {
                if (IsClosed)
                    return false;

                if (Next.Count > 0)
                    return true;

                if (isOutOfOrder && OutOfOrder.Count > 0)
                    return true;

                return Entries.Any(x => x.IsOpen);
            }
        }

        public ObservableCollection<Entry> Entries { get; }
        protected Entry Parent { get; }

        /// <summary>
        /// Follows Parent links up to the entry that has no parent and casts it to EntryList.
        /// </summary>
        public EntryList List
        {
            get
            {
                if (Parent != null)
                    return Parent.List;
                return this.CastTo<EntryList>();
            }
        }

        public ISummarizeable Summarizeable
        {
            get
            {
                if (!(this is ISummarizeable) && Parent != null)
                    return Parent.Summarizeable;
                return this as ISummarizeable;
            }
        }

        public long OpenChilds => Entries.ToList().Count(x => x.IsOpen);

        protected Entry(Entry parent)
        {
            Parent = parent;
            Entries = ObservableCollectionExtension.Create<Entry>();

            // Defaults shared by both queues: the closed result builds nothing and is added neither
            // to the parent nor to the pending entries.
            var closed = CreatableResult.True(x => null, false, false);
            var failed = CreatableResult.False();
            Next = new DecisionQueue<Line, CreatableResult>(closed, failed);
            OutOfOrder = new DecisionQueue<Line, CreatableResult>(closed, failed);
        }

        public virtual bool IsNext(Line line)
        {
            if (IsClosed)
                return false;

            // Open children get the line first, so a nested rule wins over this entry's own rules.
            // Any stops at the first child that takes the line.
            List<Entry> list = Entries.Where(x => x.IsOpen).ToList();
            if (list.Count > 0 && list.Any(x => x.IsNext(line)))
                return true;

            if (Next.Count > 0)
            {
                CreatableResult entry = Next.Next(line);
                if (entry.Success)
                {
                    Entry createdEntry = entry.Create(this);
                    if (entry.AddToParent)
                        Entries.Add(createdEntry);
                    else if (entry.Pending)
                        List.PendingEntries.Add(createdEntry);

                    entry.Finish();
                    return true;
                }
            }

            if (OutOfOrder.Count > 0)
            {
                CreatableResult entry = OutOfOrder.Next(line);
                if (entry.Success)
                {
                    // An out-of-order match drops every remaining Next rule, and its OutOfOrder
                    // rules now count toward IsOpen.
                    isOutOfOrder = true;
                    Next.Clear(); 

                    Entry createdEntry = entry.Create(this);
                    if (entry.AddToParent)
                        Entries.Add(createdEntry);
                    else if (entry.Pending)
                        List.PendingEntries.Add(createdEntry);

                    entry.Finish();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Takes over another entry's children and queued rules. The children are added here, but
        /// their Parent stays the other entry.
        /// </summary>
        protected void Merge(Entry entry)
        {
            Entries.AddRange(entry.Entries);
            Next.Merge(entry.Next);
            OutOfOrder.Merge(entry.OutOfOrder);
        }

        /// <summary>
        /// Closes only children that are still open, recursively. This entry's own IsClosed is left
        /// unchanged.
        /// </summary>
        public virtual void Close()
        {
            Entries.Where(x => x.IsOpen).ToList().ForEach(x => x.Close());
        }
    }

    public static class EntryExtension
    {
        /// <summary>
        /// Uses the culture-sensitive string.StartsWith. A match wraps the line in a new
        /// UndefinedEntry that is added to the parent.
        /// </summary>
        public static CreatableResult StartsWith(this Line line, string text)
        {
            if (line.Message.StartsWith(text))
                return CreatableResult.True(p => new UndefinedEntry(p, line), true, true);
            return CreatableResult.False();
        }
    }

    public class EntryList : Entry
    {
        /// <summary>
        /// Holds entries placed outside the tree by results with addToParent false and pending
        /// true. These entries get each line before the tree does.
        /// </summary>
        public List<Entry> PendingEntries { get; }
        public List<Entry> PostProcessingEntries { get; }

        public EntryList() : base(null)
        {
            PendingEntries = new List<Entry>();
            PostProcessingEntries = new List<Entry>();
        }

        public override bool IsNext(Line line)
        {
            if (PendingEntries.Any(x => x.IsNext(line)))
                return true;

            if (base.IsNext(line))
                return true;
            // Post-processing entries are tried last, and only when neither the pending entries
            // nor the tree took the line.
            return PostProcessingEntries.Any(x => x.IsNext(line));
        }

        public override void Close()
        {
            base.Close();
            PendingEntries.Where(x => x.IsOpen).ToList().ForEach(x => x.Close());
        }
    }
}
