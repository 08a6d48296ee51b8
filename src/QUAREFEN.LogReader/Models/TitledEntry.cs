/*
 * Adds a title and an expanded flag that raise change notifications only when the value actually
 * changes, plus an IsSummarized flag that raises none. CombinedTitleEntry listens to these
 * notifications to rebuild its own title.
 */
using QUAREFEN.Core.Client;
using QUAREFEN.Core;

namespace QUAREFEN.LogReader.Models
{
    public abstract class TitledEntry : Entry
    {
        protected TitledEntry(Entry parent) : base(parent)
        {
        }

        string _NOTUSE_Title;

        public string Title
        {
            get => _NOTUSE_Title;
            protected set
            {
                if (Equals(_NOTUSE_Title, value))
                    return;
                _NOTUSE_Title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        bool _NOTUSE_IsExpanded;

        public bool IsExpanded
        {
            get => _NOTUSE_IsExpanded;
            protected set
            {
                if (Equals(_NOTUSE_IsExpanded, value))
                    return;
                _NOTUSE_IsExpanded = value;
                RaisePropertyChanged(nameof(IsExpanded));
            }
        }

        /// <summary>
        /// This flag raises no notification. Changing it later does not, by itself, cause a parent
        /// to rebuild its title.
        /// </summary>
        public bool IsSummarized { get; protected set; }
    }
}
