/*
 * Initialises Serilog with a platform-supplied LoggerConfiguration transform and exposes the log
 * file name.
 */
using System;
using Serilog;

namespace ValtaVik.Services.Logging
{
    public interface ILogService
    {
        void Initialize(Func<LoggerConfiguration, LoggerConfiguration> platformConfiguration);
        string LogFileName { get; }
    }
}
