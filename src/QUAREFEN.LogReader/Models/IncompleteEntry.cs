/*
 * Collects lines in a single UndefinedEntry under a root titled "Incomplete Entries" that is
 * expanded and summarized. The root is closed from the start, so it never takes lines through
 * IsNext; Add appends straight to the wrapper instead.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader.Models
{
    public class IncompleteEntry : RootEntry
    {
        private readonly UndefinedEntry linesWrapper;

        public IncompleteEntry(Entry parent, Line line) : base(parent, true)
        {
            IsClosed = true;
            linesWrapper = new UndefinedEntry(this, line);
            Entries.Add(linesWrapper);
            Title = "Incomplete Entries";
            IsExpanded = true;
            IsSummarized = true;
        }

        public void Add(Line line)
        {
            linesWrapper.Lines.Add(line);
        }
    }
}
