using System;
using System.Reflection;
using System.Threading;
using Xunit;
using static QUAREFEN.LogReader.Tests.Log;

namespace QUAREFEN.LogReader.Tests
{
	public class WizardTests
	{
		/// <summary>
		/// What the file dialog does once a file is chosen: the new-file entry gets its Path and
		/// raises Opened.
		/// </summary>
		static void ChooseInDialog(OpenFileViewModel newFile, string path)
		{
			typeof(OpenFileViewModel).GetProperty(nameof(OpenFileViewModel.Path)).SetValue(newFile, path);
			var opened = (EventHandler)typeof(OpenFileViewModel).GetField("Opened", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(newFile);
			opened(newFile, EventArgs.Empty);
		}

		[Fact]
		public void StepsMoveOnAndBackInTheShell()
		{
			LogReaderAreaViewModel shell = ViewTests.Shell();
			string path = Write(ReceivedMail(Accepted("250")));

			Assert.Equal(Properties.Resources.Title + Properties.Resources.TitleBy, ShowFileTests.TestWindow.LastTitle);
			var menu = Assert.IsType<PluginsAreaViewModel>(shell.Menu);
			Assert.Equal(new[] { new Language().Name }, menu.Plugins);
			var open = Assert.IsType<OpenFileAreaViewModel>(shell.Content);

			ChooseInDialog(open.Files[0], path);
			var show = Assert.IsType<ShowFileAreaViewModel>(shell.Content);
			Assert.Equal(System.IO.Path.GetFileName(path), show.CurrentFile);

			show.HelpImproveCommand.Execute(null);
			var help = Assert.IsType<HelpImproveAreaViewModel>(shell.Content);
			// The path and the plug-in's anonymizer came along: the text is the log without its addresses.
			Assert.True(SpinWait.SpinUntil(() => help.Text.StartsWith("\"TCPIP\""), 20000));
			Assert.DoesNotContain("10.0.0.1", help.Text);

			help.BackCommand.Execute(null);
			Assert.Same(show, shell.Content);
			show.BackCommand.Execute(null);
			Assert.Same(open, shell.Content);
			// The chosen file is now listed and opens again.
			open.Files[1].OpenCommand.Execute(null);
			Assert.Same(show, shell.Content);
			Assert.Equal(System.IO.Path.GetFileName(path), show.CurrentFile);
			Assert.Same(menu, shell.Menu);
		}

		[Fact]
		public void FileNoLanguageReadsGoesToHelpImproveUnchanged()
		{
			LogReaderAreaViewModel shell = ViewTests.Shell();
			string path = Write("not a log line 10.0.0.1");

			ChooseInDialog(((OpenFileAreaViewModel)shell.Content).Files[0], path);
			((ShowFileAreaViewModel)shell.Content).HelpImproveCommand.Execute(null);

			var help = Assert.IsType<HelpImproveAreaViewModel>(shell.Content);
			Assert.True(SpinWait.SpinUntil(() => help.Text.StartsWith("not a log line 10.0.0.1"), 20000));
		}
	}
}
