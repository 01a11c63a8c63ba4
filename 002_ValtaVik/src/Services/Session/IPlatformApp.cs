/*
 * Hook through which each platform registers its own services with Prism's container.
 */
using Prism.Ioc;

namespace ValtaVik.Services.Session
{
    public interface IPlatformApp
    {
        void RegisterPlatformServices(IContainerRegistry containerRegistry);
    }
}
