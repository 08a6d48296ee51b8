/*
 * Wizard step that shows a log file, optionally anonymized, so it can be reviewed and sent with a
 * comment. On activation it takes the path and an optional anonymizer from the wizard parameters
 * and loads the text on a worker task. Submit posts the shown text to the feedback URL from the
 * settings and reports the server's reply. Back returns to the previous step with the same path.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Area;
using QUAREFEN.LogReader.Helper;
using QUAREFEN.LogReader.Properties;

namespace QUAREFEN.LogReader
{
	internal class HelpImproveAreaViewModel : WizardStepAreaViewModel
	{
		private string file;
		/// <summary>
		/// May be null, in which case the file text is shown unchanged.
		/// </summary>
		private IAnonymizer anonymizer;
		private string text;
		private string message;
		private string comment;

		public ActionCommand BackCommand { get; }

		public ActionCommand SubmitCommand { get; }

		/// <summary>
		/// Holds a progress notice first and then the file content. It has a public setter, and its
		/// value at submit time is what is posted.
		/// </summary>
		public string Text
		{
			get => text;
			set
			{
				if (Equals(text, value))
					return;
				text = value;
				RaisePropertyChanged();
			}
		}

		public string Comment
		{
			get => comment;
			set
			{
				if (Equals(comment, value))
					return;
				comment = value;
				RaisePropertyChanged();
			}
		}

		public string Message
		{
			get => message;
			private set
			{
				if (Equals(message, value))
					return;
				message = value;
				RaisePropertyChanged();
			}
		}

		public HelpImproveAreaViewModel()
		{
			BackCommand = new ActionCommand(Back);
			SubmitCommand = new ActionCommand(Submit);
			// Placeholder shown until the worker task replaces it.
			Text = Resources.ReadingFile;
		}

		public override Uri GetResources()
		{
			return PackUri.Create(this, "/HelpImproveArea/HelpImproveAreaView.xaml");
		}

		public override void OnActivate(WizardParameter parameter)
		{
			base.OnActivate(parameter);
			file = parameter.Get<string>(ParameterName.Path);
			anonymizer = parameter.Get<IAnonymizer>(ParameterName.Anonymizer);
			// The file is read on a worker task so that large logs do not block the UI; a failure
			// is shown in place of the text.
			Task.Factory.StartNew(ReadFile).ContinueWith(t => Text = t.Exception.GetBaseException().Message, TaskContinuationOptions.OnlyOnFaulted);
		}

		private void ReadFile()
		{
			// Runs on a worker thread, so Text and its change notification are set off the UI
			// thread.
			var f = File.ReadAllText(file);
			if (anonymizer == null)
			{
				Text = f;
				return;
			}
			// The notice is set first so the view has something to show until the anonymized text
			// replaces it.
			Text = Resources.AnonymizeFile;
			Text = anonymizer.Anonymize(f);
		}

		private void Back()
		{
			// Only the path is passed back; the anonymizer is not.
			GoToPreviousStep(WizardParameter.Create().Add(ParameterName.Path, file));
		}

		/// <summary>
		/// An async void command handler, so exceptions from the request are not returned to the
		/// caller; a failed request is shown as the message.
		/// </summary>
		private async void Submit()
		{
			try
			{
				using (var client = new HttpClient())
				{
					// The comment is URL-encoded into the query string, while the text goes as the
					// request body.
					var response = await client.PostAsync($"{Settings.Default.FeedbackUrl}?comment={HttpUtility.UrlEncode(Comment)}",
						new StringContent(Text));
					var content = await response.Content.ReadAsStringAsync();
					// Only the exact reply OK counts as success; any other body is shown as the
					// message unchanged.
					if (content == "OK")
						Message = Resources.SubmitSuccessfull;
					else
						Message = content;
				}
			}
			catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
			{
				Message = e.GetBaseException().Message;
			}
		}
	}
}
