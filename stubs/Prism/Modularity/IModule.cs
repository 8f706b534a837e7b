// Stand-in for Prism: a module the bootstrapper initializes, written from its callers in this tree.
namespace Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }
}
