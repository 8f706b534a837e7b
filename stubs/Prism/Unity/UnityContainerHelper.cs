// Stand-in for Prism: resolving through Unity without failing, written from its callers in this tree.
using Unity;

namespace Prism.Unity
{
    public static class UnityContainerHelper
    {
        /// <summary>
        /// The resolved instance, or the default of T when the container cannot build one.
        /// </summary>
        public static T TryResolve<T>(IUnityContainer container)
        {
            try
            {
                return container.Resolve<T>();
            }
            catch (ResolutionFailedException)
            {
                return default(T);
            }
        }
    }
}
