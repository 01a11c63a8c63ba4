/*
 * Sets up Serilog file logging, with one log file per service instance named from its UTC start
 * time, and prunes old logs in the background. Initialize must be called to point the global
 * logger at that file. The passed function may extend the configuration before the logger is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using Serilog;
using Serilog.Events;
using Xamarin.Essentials;
using Xamarin.Forms;


namespace ValtaVik.Services.Logging
{
	public class LogService : ILogService
	{
		private const int DaysOfLogsToKeep = 10;
		private const string SerilogFormat = "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] [{ThreadID}] [{ClassName}.{MemberName}] {Message:lj}{NewLine}";
		private const string LogsFolder = "Logs";

		public string LogFileName { get; }

		public LogService()
		{
			var logsFolderFullPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), LogsFolder);
			if (!Directory.Exists(logsFolderFullPath))
				Directory.CreateDirectory(logsFolderFullPath);

			LogFileName = Path.Combine(logsFolderFullPath, $"{DateTime.UtcNow:s}.log");

			// Cleanup runs on the thread pool, so the constructor does not wait for files to be
			// deleted.
			Task.Run(() => CleanupOldLogs(logsFolderFullPath));
		}

		public void Initialize(Func<LoggerConfiguration, LoggerConfiguration> platformConfiguration)
		{
			const LogEventLevel logEventLevel = LogEventLevel.Information;

			var loggerConfiguration = new LoggerConfiguration()
				.Enrich.FromLogContext()
				.WriteTo.File(LogFileName, logEventLevel, SerilogFormat);
			Log.Logger = platformConfiguration(loggerConfiguration).CreateLogger();
		}

		private void CleanupOldLogs(string logsFolderPath)
		{
			var now = DateTime.Now;
			var logsToDelete = new List<string>();
			var logFiles = Directory.EnumerateFiles(logsFolderPath);

			foreach (var logFile in logFiles)
			{
				DateTime logFileDateTime;
				var dateTimePart = Path.GetFileName(logFile).Replace(".log", "");
				// Any file whose name without .log does not parse in the s format is deleted as
				// well.
				if (!DateTime.TryParseExact(dateTimePart, "s", CultureInfo.InvariantCulture, DateTimeStyles.None, out logFileDateTime))
				{
					logsToDelete.Add(logFile);
				}
				else if (now - logFileDateTime > TimeSpan.FromDays(DaysOfLogsToKeep))
				{
					logsToDelete.Add(logFile);
				}
			}

			foreach (var logFileToDelete in logsToDelete)
			{
				File.Delete(logFileToDelete);
			}
		}
	}
}
