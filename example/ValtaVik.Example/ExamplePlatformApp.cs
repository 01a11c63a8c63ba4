using System;
using Prism.Ioc;
using Serilog;
using Serilog.Events;
using ValtaVik.Services.Session;
using ValtaVik.Services.Store;

namespace ValtaVik.Example
{
    /// <summary>
    /// The platform's own services, as the Android head registers them: its store and its log sinks.
    /// </summary>
    public class ExamplePlatformApp : IPlatformApp
    {
        public void RegisterPlatformServices(IContainerRegistry containerRegistry)
        {
            containerRegistry.RegisterSingleton<IStoreService, ExampleStoreService>();
            containerRegistry.RegisterInstance<Func<LoggerConfiguration, LoggerConfiguration>>(
                configuration => configuration.WriteTo.Console(LogEventLevel.Warning));
        }
    }
}
