/*
 * A combined-title entry that also collects summary notes. Each of the five note methods wraps the
 * text and an optional tooltip in a SummarizeEntry of the matching weight and appends it to
 * Summarize, which RootEntryViewModel mirrors into its Summary.
 */
using System.Collections.ObjectModel;
using QUAREFEN.Core.Client;
using QUAREFEN.Core;
using System.Windows;
using System.Windows.Threading;

namespace QUAREFEN.LogReader.Models
{
    public class RootEntry : CombinedTitleEntry, ISummarizeable
    {
        public ObservableCollection<SummarizeEntry> Summarize { get; }

        public RootEntry(Entry parent, bool autoCombine = true) : base(parent, autoCombine)
        {
            // Notes keep the order in which they were added. Nothing here sorts them by weight.
            Summarize = ObservableCollectionExtension.Create<SummarizeEntry>();
        }

        public void Error(string text, string tooltip = null)
        {
            Summarize.Add(SummarizeEntry.Error(text, tooltip));
        }

        public void Warning(string text, string tooltip = null)
        {
            Summarize.Add(SummarizeEntry.Warning(text, tooltip));
        }

        public void Info(string text, string tooltip = null)
        {
            Summarize.Add(SummarizeEntry.Info(text, tooltip));
        }

        public void Success(string text, string tooltip = null)
        {
            Summarize.Add(SummarizeEntry.Success(text, tooltip));
        }

        public void Hint(string text, string tooltip = null)
        {
            Summarize.Add(SummarizeEntry.Hint(text, tooltip));
        }
    }
}
