/*
 * First wizard step that lists files to open. The first entry opens a new file. Each file it opens
 * is added to the list as a reopenable entry, and then the wizard moves on with that path. Opening
 * a listed entry also moves on with its path.
 */
using System;
using System.Collections.ObjectModel;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Area;
using QUAREFEN.LogReader.Helper;

namespace QUAREFEN.LogReader
{
	internal class OpenFileAreaViewModel : WizardStepAreaViewModel
	{
		public ObservableCollection<OpenFileViewModel> Files { get; }

		public OpenFileAreaViewModel()
		{
			Files = new ObservableCollection<OpenFileViewModel>();
			var newFile = new OpenNewFileViewModel();
			newFile.Opened += OnNewFileOpened;
			Files.Add(newFile);
		}

		public override Uri GetResources()
		{
			return PackUri.Create(this, "/OpenFileArea/OpenFileAreaView.xaml");
		}

		private void OnNewFileOpened(object sender, EventArgs eventArgs)
		{
			var openFileViewModel = new OpenFileViewModel(((OpenNewFileViewModel)sender).Path);
			openFileViewModel.Opened += OnFileOpened;
			Files.Add(openFileViewModel);
			// The sender is the OpenNewFileViewModel. It can be cast to OpenFileViewModel in
			// OnFileOpened because it was added to Files, so its Path is the one passed on.
			OnFileOpened(sender, eventArgs);
		}

		private void OnFileOpened(object sender, EventArgs eventArgs)
		{
			var s = (OpenFileViewModel)sender;
			GoToNextStep(WizardParameter.Create().Add(ParameterName.Path, s.Path));
		}
	}
}
