/*
 * Represents one file that can be opened. Name is the file-name part of the path. OpenCommand
 * raises Opened so a listener can read Path, and a subclass may change Path before raising the
 * event.
 */
using QUAREFEN.Core.Client;
using System;
using System.IO;

namespace QUAREFEN.LogReader
{
    class OpenFileViewModel : ViewModel
    {
        public string Name { get; }
        public string Path { get; protected set; }

        public ActionCommand OpenCommand { get; }

        public event EventHandler Opened;

        public OpenFileViewModel(string path)
        {
            Path = path;
            Name = System.IO.Path.GetFileName(path);
            OpenCommand = new ActionCommand(Open);
        }

        protected virtual void Open()
        {
            Opened?.Invoke(this, EventArgs.Empty);
        }
    }


}
