// Stand-in for the maker's application framework QUAREFEN.Core (not available): modules and the
// loader that starts them.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using QUAREFEN.Core.Dependency;

namespace QUAREFEN.Core.Client.Module
{
	public abstract class ModuleBase
	{
		protected IDependencyResolver DependencyResolver { get; }

		protected ModuleBase(IDependencyResolver dependencyResolver)
		{
			DependencyResolver = dependencyResolver;
		}
	}

	public static class ModuleLoader
	{
		/// <summary>
		/// Creates through the resolver every non-abstract ModuleBase type in the program's assembly and
		/// in each dll of its folder; a dll or type that cannot be loaded is passed over.
		/// </summary>
		public static void Load(IDependencyResolver resolver, Assembly program)
		{
			var resolve = (DependencyResolver)resolver;
			var assemblies = new[] { program }.Concat(Directory.GetFiles(Path.GetDirectoryName(program.Location), "*.dll")
				.Select(TryLoad).Where(x => x != null && x != program));
			foreach (Assembly assembly in assemblies)
			{
				foreach (Type type in GetTypes(assembly).Where(x => typeof(ModuleBase).IsAssignableFrom(x) && !x.IsAbstract))
					resolve.Get(type);
			}
		}

		static Assembly TryLoad(string path)
		{
			try
			{
				return Assembly.LoadFrom(path);
			}
			catch (Exception)
			{
				return null;
			}
		}

		static Type[] GetTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(x => x != null).ToArray();
			}
		}
	}
}
