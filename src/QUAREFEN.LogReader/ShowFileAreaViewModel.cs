/*
 * A wizard step that shows a parsed log file. On activation it reads the Path parameter, picks the
 * first language whose CanRead accepts the file, and gets a reader from that language whose Read
 * returns the EntryList tree. NextCommand calls the reader's Next with 1000 and AllCommand with
 * long.MaxValue; both are enabled only while the reader is not closed. Changes to the root's
 * children are mirrored into Entries as RootEntryViewModel wrappers, and the reader's statistics
 * are forwarded as this view model's own properties.
 */
using QUAREFEN.LogReader.Models;
using QUAREFEN.Core;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Area;
using QUAREFEN.LogReader.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace QUAREFEN.LogReader
{
    class ShowFileAreaViewModel : WizardStepAreaViewModel, IRaisePropertyChanged
    {
        /// <summary>
        /// Languages are checked in list order, and FindLanguage takes the first that can read the
        /// file.
        /// </summary>
        readonly IList<ILanguage> languages;
        /// <summary>
        /// Replaced on each Open. It relays the reader's property changes under the same names on
        /// this view model.
        /// </summary>
        PropertyChangedForwarder propertyChangedForwarder;
        LanguageReader fileReader;

        EntryList _NOTUSE_Root;
        public EntryList Root
        {
            get => _NOTUSE_Root;
            private set
            {
                _NOTUSE_Root = value;
                RaisePropertyChanged(nameof(Root));
            }
        }

        public ObservableCollection<RootEntryViewModel> Entries { get; }

        /// <summary>
        /// These read zero until a reader exists.
        /// </summary>
        public long Lines => fileReader?.Lines ?? 0;
        public long LinesPerSecond => fileReader?.LinesPerSecond ?? 0;
        public long OpenRoots => fileReader?.OpenRoots ?? 0;
        public long PendingEntries => fileReader?.PendingEntries ?? 0;
        public double ReadTime => fileReader?.ReadTime ?? 0;

        string _NOTUSE_CurrentFile;
        public string CurrentFile
        {
            get => _NOTUSE_CurrentFile;
            private set
            {
                _NOTUSE_CurrentFile = value;
                RaisePropertyChanged(nameof(CurrentFile));
            }
        }

        string fileName;
        ILanguage currentLanguage;
        readonly IMessageSystem messageSystem;

        public ActionCommand BackCommand { get; }
        public ActionCommand NextCommand { get; }
        public ActionCommand AllCommand { get; }
        public ActionCommand HelpImproveCommand { get; }

        public ShowFileAreaViewModel(IList<ILanguage> languages, IMessageSystem messageSystem)
        {
            this.languages = languages;
            this.messageSystem = messageSystem;
            Entries = new ObservableCollection<RootEntryViewModel>();

            BackCommand = new ActionCommand(GoToPreviousStep);
            // CanExecute is checked again only through RefreshNextCommands, which runs on Open and
            // whenever the reader raises Closed.
            NextCommand = new ActionCommand(()
                                    => fileReader.Next(1000L), () => fileReader != null && !fileReader.IsClosed);
            AllCommand = new ActionCommand(()
                                    => fileReader.Next(long.MaxValue), () => fileReader != null && !fileReader.IsClosed);
            HelpImproveCommand = new ActionCommand(HelpImprove);
        }

        public override Uri GetResources()
        {
            return PackUri.Create(this, "/ShowFileArea/ShowFileAreaView.xaml");
        }

        /// <summary>
        /// Every activation reopens from the Path parameter, so coming back to this step reads the
        /// file again.
        /// </summary>
        public override void OnActivate(WizardParameter parameter)
        {
            base.OnActivate(parameter);
            string path = parameter.Get<string>(ParameterName.Path);
            Open(path);
        }

        void Open(string path)
        {
            CurrentFile = Path.GetFileName(path);
            fileName = path;

            // Reopening first detaches from the previous root and reader, so their later events do
            // not reach this view model.
            if (Root != null)
                Root.Entries.CollectionChanged -= OnEntriesCollectionChanged;

            if (fileReader != null)
            {
                fileReader.Close();
                fileReader.Closed -= RefreshNextCommands;
            }

            // Entries is cleared before the language check, so a file with no matching language
            // shows an empty list.
            Entries.Clear();
            // fileName must already hold the new path here, because FindLanguage tests fileName,
            // not the argument.
            currentLanguage = FindLanguage();

            if (currentLanguage == null)
            {
                // The message is started as a task, so Open returns without waiting for the user
                // to answer it.
                Task.Factory.StartNew(() =>
                    messageSystem.Show(Properties.Resources.LanguageNotFound, Properties.Resources.LanguageNotFoundTitle));
                return;
            }

            fileReader = currentLanguage.GetReader(path, 5000);
            fileReader.Closed += RefreshNextCommands;
            // Called directly so the command states match the new reader right away.
            RefreshNextCommands(null, null);
            Root = fileReader.Read();
            // Only changes made after this subscription reach Entries. Children already present
            // when Read returns are not wrapped here.
            Root.Entries.CollectionChanged += OnEntriesCollectionChanged;
            propertyChangedForwarder = new PropertyChangedForwarder(this, fileReader);
            propertyChangedForwarder.ForwardPropertyChanged(nameof(Lines), nameof(Lines));
            propertyChangedForwarder.ForwardPropertyChanged(nameof(LinesPerSecond), nameof(LinesPerSecond));
            propertyChangedForwarder.ForwardPropertyChanged(nameof(OpenRoots), nameof(OpenRoots));
            propertyChangedForwarder.ForwardPropertyChanged(nameof(PendingEntries), nameof(PendingEntries));
            propertyChangedForwarder.ForwardPropertyChanged(nameof(ReadTime), nameof(ReadTime));
        }

        void RefreshNextCommands(object sender, EventArgs e)
        {
            // Both commands are refreshed together through GlobalDispatcher.InvokeIfRequired. The
            // sender and arguments are ignored, which is why Open can pass null.
            GlobalDispatcher.InvokeIfRequired(()
                                => {
            NextCommand.RefreshCanExecute();
            AllCommand.RefreshCanExecute();});
        }

        /// <summary>
        /// Passes the full path and the current language's anonymizer to the next step; with no
        /// language found, no anonymizer is passed.
        /// </summary>
        void HelpImprove()
        {
            WizardParameter parameter = WizardParameter.Create()
                .Add(ParameterName.Path, fileName)
                .Add(ParameterName.Anonymizer, currentLanguage?.GetAnonymizer());
            GoToNextStep(parameter);
        }

        ILanguage FindLanguage()
        {
            // Gathers every language that accepts fileName and returns the first one, or null if
            // none does. Example: for languages A, B and C where only B and C accept the file, the
            // result is B.
            var list = new List<ILanguage>();

            foreach (ILanguage language in languages)
            {
                if (language.CanRead(fileName))
                    list.Add(language);
            }
            return list.FirstOrDefault();
        }

        /// <summary>
        /// Keeps Entries in step with Root.Entries: removals match by model or by the entry a
        /// wrapper holds, and a non-root entry is wrapped in its own RootEntry.
        /// </summary>
        void OnEntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs args)
        {
            // Removals are handled before additions, so a replaced item loses its old wrapper
            // before the new one is added.
            if (args.OldItems != null)
            {
                args.OldItems.OfType<Entry>()
                    .ForEach(entry => Entries.Remove(Entries.FirstOrDefault(x => x.ToModel().Equals(entry) || x.ToModel().Entries.Contains(entry))));
            }
            if(args.NewItems != null)
            {
                foreach (object obj in args.NewItems)
                {
                    switch (obj)
                    {
                        case RootEntry rootEntry:                           
                            // A RootEntry is wrapped as it is, without an extra parent.
                            Entries.Add(new RootEntryViewModel(rootEntry));
                            break;
                        default:
                            // Any other entry gets a new RootEntry with Root as parent. With
                            // autoCombine on, adding the entry lets a titled entry supply the
                            // wrapper's title.
                            var entry = new RootEntry(Root, true);
                            entry.Entries.Add((Entry)obj);
                            Entries.Add(new RootEntryViewModel(entry));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Routes the interface call to this view model's own RaisePropertyChanged, which the
        /// forwarder built with this instance relies on.
        /// </summary>
        void IRaisePropertyChanged.RaisePropertyChanged(string property) => RaisePropertyChanged(property);
    }
}
