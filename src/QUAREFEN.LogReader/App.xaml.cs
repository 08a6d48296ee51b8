/*
 * Starts the WPF application. It registers a default for Settings.xml from the embedded settings
 * resource, then builds and shows the main window with dependency injection, fullscreen disabled
 * and catch-all exception handling.
 */
using System.Windows;
using QUAREFEN.Core.Client;
using QUAREFEN.Core.Dependency;
using QUAREFEN.LogReader.Properties;

namespace QUAREFEN.LogReader
{
	/// <summary>
	///     Interaktionslogik für "App.xaml"
	/// </summary>
	public partial class App
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			DefaultSettings.SetDefault("Settings.xml", QUAREFEN.LogReader.Properties.Resources.Settings);
			WindowManager
				.CreateMain<DefaultWindow, AreaWindowViewModel>()
				.WithDependencyInjection()
				.DisableFullscreen()
				.CatchAllExceptions()
				.Show();
		}
	}
}
