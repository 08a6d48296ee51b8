/*
 * Module class for this assembly; it only passes the dependency resolver to ModuleBase.
 */
using QUAREFEN.Core.Client.Module;
using QUAREFEN.Core.Dependency;

namespace QUAREFEN.LogReader
{
	class Module : ModuleBase
	{
		public Module(IDependencyResolver dependencyResolver)
			: base(dependencyResolver)
		{
		}
	}
}
