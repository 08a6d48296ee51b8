/*
 * When constructed, registers the log language with the dependency resolver and adds this module's
 * view resources to the window.
 */
namespace QUAREFEN.LogReader
{
    using QUAREFEN.Core.Client;
    using QUAREFEN.Core.Client.Module;
    using QUAREFEN.Core.Dependency;

    public class Module : ModuleBase
    {
        public Module(IDependencyResolver dependencyResolver) : base(dependencyResolver)
        {
            this.DependencyResolver.Bind<ILanguage>().To<Language>();
            this.DependencyResolver.Get<IWindow>().AddResource(PackUri.Create(this, "Views/Views.xaml"));
        }
    }
}
