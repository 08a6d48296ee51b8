// Stand-in for the maker's application framework QUAREFEN.Core (not available): the main window, its
// builder, the message box, pack URIs, default settings and the view model helpers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using QUAREFEN.Core.Client.Area;
using QUAREFEN.Core.Client.Module;
using QUAREFEN.Core.Dependency;

namespace QUAREFEN.Core.Client
{
	public interface IWindow
	{
		string Title { get; set; }

		/// <summary>
		/// Merges the ResourceDictionary at uri into the window's resources.
		/// </summary>
		void AddResource(Uri uri);
	}

	public interface IMessageSystem
	{
		void Show(string message, string title);
	}

	/// <summary>
	/// Shows a message box on the UI thread, also when called from a task.
	/// </summary>
	public class MessageSystem : IMessageSystem
	{
		public void Show(string message, string title)
		{
			GlobalDispatcher.InvokeIfRequired(() => MessageBox.Show(message, title));
		}
	}

	public static class PackUri
	{
		static PackUri()
		{
			// WPF registers the pack scheme only once its packaging types are used; registering it
			// here lets pack URIs be made before any Application exists.
			if (!UriParser.IsKnownScheme("pack"))
				UriParser.Register(new GenericUriParser(GenericUriParserOptions.GenericAuthority), "pack", -1);
		}

		/// <summary>
		/// pack://application:,,,/&lt;owner's assembly&gt;;component/&lt;path&gt;
		/// </summary>
		public static Uri Create(object owner, string path)
		{
			return new Uri($"pack://application:,,,/{owner.GetType().Assembly.GetName().Name};component/{path.TrimStart('/')}");
		}
	}

	/// <summary>
	/// The content each settings file holds by default; nothing is written.
	/// </summary>
	public static class DefaultSettings
	{
		static readonly Dictionary<string, string> contents = new Dictionary<string, string>();

		public static void SetDefault(string fileName, string content)
		{
			contents[fileName] = content;
		}

		public static string Get(string fileName) => contents[fileName];
	}

	public abstract class ViewModel : NotificationObject
	{
	}

	public abstract class NotificationViewModel<TModel> : ViewModel where TModel : INotifyPropertyChanged
	{
		protected TModel Model { get; }

		protected NotificationViewModel(TModel model)
		{
			Model = model;
		}

		public TModel ToModel() => Model;

		/// <summary>
		/// Raises ownName whenever the model raises modelName.
		/// </summary>
		protected void ForwardPropertyChanged(string modelName, string ownName)
		{
			Model.PropertyChanged += (sender, args) =>
			{
				if (args.Is(modelName))
					RaisePropertyChanged(ownName);
			};
		}
	}

	public class ActionCommand : ICommand
	{
		readonly Action execute;
		readonly Func<bool> canExecute;

		public event EventHandler CanExecuteChanged;

		public ActionCommand(Action execute, Func<bool> canExecute = null)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter) => canExecute?.Invoke() ?? true;

		public void Execute(object parameter) => execute();

		public void RefreshCanExecute()
		{
			CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// The values handed from one wizard step to another.
	/// </summary>
	public class WizardParameter
	{
		readonly Dictionary<string, object> values = new Dictionary<string, object>();

		public static WizardParameter Create() => new WizardParameter();

		public WizardParameter Add(string key, object value)
		{
			values[key] = value;
			return this;
		}

		public T Get<T>(string key) => values.TryGetValue(key, out object value) ? (T)value : default(T);
	}

	public static class WindowManager
	{
		public static WindowBuilder<TWindow, TViewModel> CreateMain<TWindow, TViewModel>()
			where TWindow : Window, IWindow, new()
		{
			return new WindowBuilder<TWindow, TViewModel>();
		}
	}

	public class WindowBuilder<TWindow, TViewModel> where TWindow : Window, IWindow, new()
	{
		bool fullscreen = true;
		bool catchAllExceptions;

		internal IDependencyResolver DependencyResolver { get; set; }

		public WindowBuilder<TWindow, TViewModel> DisableFullscreen()
		{
			fullscreen = false;
			return this;
		}

		/// <summary>
		/// An unhandled exception on the UI thread is shown in a message box instead of ending the program.
		/// </summary>
		public WindowBuilder<TWindow, TViewModel> CatchAllExceptions()
		{
			catchAllExceptions = true;
			return this;
		}

		public void Show()
		{
			var window = new TWindow();
			GlobalDispatcher.Register(window.Dispatcher);
			var messageSystem = new MessageSystem();
			if (catchAllExceptions)
			{
				window.Dispatcher.UnhandledException += (sender, args) =>
				{
					messageSystem.Show(args.Exception.ToString(), args.Exception.GetType().Name);
					args.Handled = true;
				};
			}
			window.WindowState = fullscreen ? WindowState.Maximized : WindowState.Normal;

			var resolver = (DependencyResolver)DependencyResolver;
			resolver.BindInstance<IWindow>(window);
			resolver.BindInstance<IMessageSystem>(messageSystem);
			resolver.BindInstance<IAreaReader>(new AreaReader(resolver));
			ModuleLoader.Load(resolver, Assembly.GetEntryAssembly());
			window.DataContext = resolver.Get<TViewModel>();
			window.Show();
		}
	}

	/// <summary>
	/// The main window: it shows the Area of its AreaWindowViewModel through the data templates that
	/// the areas add to its resources.
	/// </summary>
	public class DefaultWindow : Window, IWindow
	{
		public DefaultWindow()
		{
			Width = 1024;
			Height = 768;
			SetBinding(ContentProperty, new Binding(nameof(AreaWindowViewModel.Area)));
		}

		public void AddResource(Uri uri)
		{
			Resources.MergedDictionaries.Add(new ResourceDictionary { Source = uri });
		}
	}

	/// <summary>
	/// Shows the top-level area of Settings.xml.
	/// </summary>
	public class AreaWindowViewModel : ViewModel
	{
		public IAreaViewModel Area { get; }

		public AreaWindowViewModel(IAreaReader areaReader)
		{
			Area = areaReader.ReadMain();
			Area.OnShow();
		}
	}
}
