using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Module;
using QUAREFEN.Core.Dependency;
using Xunit;

namespace QUAREFEN.LogReader.Tests
{
	public class ShowFileTests
	{
		/// <summary>
		/// The real window and message box are WPF, so the tests bind these instead.
		/// </summary>
		internal class TestWindow : IWindow
		{
			public static readonly List<Uri> Resources = new List<Uri>();

			public static string LastTitle;

			public string Title { get => LastTitle; set => LastTitle = value; }

			public void AddResource(Uri uri) => Resources.Add(uri);
		}

		class TestMessages : IMessageSystem
		{
			public static readonly List<string> Shown = new List<string>();

			public void Show(string message, string title)
			{
				lock (Shown)
					Shown.Add(title + ": " + message);
			}
		}

		/// <summary>
		/// A resolver set up as the program's start sets it up, with the modules loaded.
		/// </summary>
		internal static DependencyResolver Resolver()
		{
			var resolver = new DependencyResolver();
			resolver.Bind<IWindow>().To<TestWindow>();
			resolver.Bind<IMessageSystem>().To<TestMessages>();
			ModuleLoader.Load(resolver, typeof(ShowFileAreaViewModel).Assembly);
			return resolver;
		}

		[Fact]
		public void ReadableFileFillsEntries()
		{
			var show = Resolver().Get<ShowFileAreaViewModel>();
			// Without a UI dispatcher, entries added before Open subscribes would not reach the view,
			// so the first 5000 lines, one batch, hold no root entry.
			string[] waiting = Enumerable.Repeat(Log.Tcp("TCP - 10.0.0.1 connected to 10.0.0.2:25."), 5000).ToArray();
			string path = Log.Write(waiting.Concat(Log.ReceivedMail(Log.Accepted("250"))).ToArray());

			show.OnActivate(WizardParameter.Create().Add("Path", path));
			Assert.True(SpinWait.SpinUntil(() => show.Lines == 5000, 20000));
			Thread.Sleep(300);
			show.NextCommand.Execute(null);

			Assert.True(SpinWait.SpinUntil(() => !show.NextCommand.CanExecute(null), 20000));
			Assert.Equal(System.IO.Path.GetFileName(path), show.CurrentFile);
			Assert.Equal("Receive mail from a@example.com to b@example.com, ", show.Entries.Single().Title);
			Assert.Equal(new[] { "SMTP", "Receive" }, show.Entries.Single().Summary.Select(x => x.Text));
		}

		[Fact]
		public void FileNoLanguageReadsShowsLanguageNotFound()
		{
			var show = Resolver().Get<ShowFileAreaViewModel>();

			show.OnActivate(WizardParameter.Create().Add("Path", Log.Write("not a log line")));

			string expected = Properties.Resources.LanguageNotFoundTitle + ": " + Properties.Resources.LanguageNotFound;
			Assert.True(SpinWait.SpinUntil(() => { lock (TestMessages.Shown) return TestMessages.Shown.Contains(expected); }, 20000));
			Assert.Empty(show.Entries);
		}
	}
}
