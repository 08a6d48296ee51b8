/*
 * Keeps unstructured raw lines in an observable list, starting with the line it was created for.
 * IncompleteEntry appends further lines to it.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core;
using System.Collections.ObjectModel;

namespace QUAREFEN.LogReader.Models
{
    public class UndefinedEntry : Entry
    {
        public ObservableCollection<Line> Lines { get; }

        public UndefinedEntry(Entry parent, Line line) : base(parent)
        {
            Lines = ObservableCollectionExtension.Create<Line>();
            Lines.Add(line);
        }
    }
}
