/*
 * Shows a file dialog when opened. Only when the chosen file exists does it store that path and
 * raise Opened; otherwise nothing happens. Its Name comes from a resource string rather than a
 * real path.
 */
using System.IO;
using Microsoft.Win32;

namespace QUAREFEN.LogReader
{
    internal class OpenNewFileViewModel : OpenFileViewModel
    {
        public OpenNewFileViewModel() : base(Properties.Resources.OpenFile)
        {
        }

        protected override void Open()
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.ShowDialog();

            if (string.IsNullOrEmpty(dialog.FileName) || !File.Exists(dialog.FileName))
                return;
            
            Path = dialog.FileName;
            base.Open();
        }
    }
}
