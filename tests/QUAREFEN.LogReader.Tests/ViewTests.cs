/*
 * Builds the areas as the program does, then checks that each view URI they register names a BAML
 * resource compiled into its assembly.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Client.Area;
using Xunit;

namespace QUAREFEN.LogReader.Tests
{
	public class ViewTests
	{
		/// <summary>
		/// The window built as the program builds it: Settings.xml's areas and the modules.
		/// </summary>
		internal static LogReaderAreaViewModel Shell()
		{
			// AreaReader parses Settings.xml on each read, so the default must be set before any
			// area is read.
			DefaultSettings.SetDefault("Settings.xml", Properties.Resources.Settings);
			var resolver = ShowFileTests.Resolver();
			resolver.Bind<IAreaReader>().To<AreaReader>();
			return (LogReaderAreaViewModel)resolver.Get<AreaWindowViewModel>().Area;
		}

		[Fact]
		public void EveryViewTheAreasAndModulesNameIsCompiled()
		{
			Shell();
			// Resources is static and grows with each Shell call, so repeats are dropped before
			// counting.
			Uri[] views = ShowFileTests.TestWindow.Resources.Distinct().ToArray();

			Assert.Equal(6, views.Length);
			foreach (Uri view in views)
			{
				// pack://application:,,,/<assembly>;component/<path>
				string[] parts = view.AbsolutePath.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
				Assembly assembly = Assembly.Load(parts[0]);
				using (var reader = new ResourceReader(assembly.GetManifestResourceStream(parts[0] + ".g.resources")))
				{
					// Compiled XAML is looked up in the assembly's .g.resources under its
					// lowercased path with .baml instead of .xaml.
					string baml = parts[1].ToLowerInvariant().Replace(".xaml", ".baml");
					Assert.Contains(baml, reader.Cast<DictionaryEntry>().Select(x => (string)x.Key));
				}
			}
		}
	}
}
