/*
 * Wraps a RootEntry for display. Title is passed through and Summary mirrors the model's
 * Summarize. Entries fills only once the entry is expanded, either by the model or by the user.
 * Each refresh adds missing children without removing any, then puts one IncompleteHintViewModel
 * at the end while the model is still open, so the view can show that more lines may come.
 */
using QUAREFEN.LogReader.Models;
using QUAREFEN.Core;
using QUAREFEN.Core.Client;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace QUAREFEN.LogReader
{
    class RootEntryViewModel : NotificationViewModel<RootEntry>
    {
        public string Title => Model.Title;
        bool? _NOTUSE_IsExpanded;

        public bool IsExpanded
        {
            // Once the user sets a value, it overrides the model's flag for good. Until then, the
            // model decides.
            get => _NOTUSE_IsExpanded ?? Model.IsExpanded;
            set
            {
                _NOTUSE_IsExpanded = value;
                if (value)
                    RefreshEntries();
            }
        }

        public ObservableCollection<Entry> Entries { get; }
        public ObservableCollection<SummarizeEntry> Summary { get; }

        public RootEntryViewModel(RootEntry model) : base(model)
        {

            ForwardPropertyChanged(nameof(Title), nameof(Title));
            ForwardPropertyChanged(nameof(IsExpanded), nameof(IsExpanded));

            Entries = new ObservableCollection<Entry>();            
            Summary = new ObservableCollection<SummarizeEntry>();
            Summary.SyncWith(Model.Summarize);

            Model.PropertyChanged += OnModelPropertyChanged;
            if (Model.IsExpanded)
                RefreshEntries();
        }

        void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            if (args.Is(nameof(RootEntry.IsExpanded)) && Model.IsExpanded)
                RefreshEntries();
        }

        void RefreshEntries()
        {
            foreach (Entry entry in Model.Entries)
            {
                if (!Entries.Contains(entry))
                    Entries.Add(entry);
            }
            // The old hint is removed first, so there is at most one hint and it always sits after
            // newly added children.
            Entries.Remove(Entries.OfType<IncompleteHintViewModel>().FirstOrDefault());

            if (Model.IsOpen)
                Entries.Add(new IncompleteHintViewModel());
        }
    }

    /// <summary>
    /// A marker entry with no parent, used only as the hint item in Entries.
    /// </summary>
    class IncompleteHintViewModel : Entry
    {
        public IncompleteHintViewModel() : base(null)
        {
        }
    }
}
