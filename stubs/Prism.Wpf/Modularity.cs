// Stand-in for Prism's module and container interfaces (Prism.Modularity, Prism.Ioc): the Prism package
// is not served here. The modules take their Unity container in their constructors and call nothing on
// these two interfaces; the shell builds each module, then calls RegisterTypes and OnInitialized.
namespace Prism.Ioc
{
    public interface IContainerRegistry
    {
    }

    public interface IContainerProvider
    {
    }
}

namespace Prism.Modularity
{
    using Prism.Ioc;

    public interface IModule
    {
        void RegisterTypes(IContainerRegistry containerRegistry);

        void OnInitialized(IContainerProvider containerProvider);
    }
}
