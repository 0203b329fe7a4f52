#region

using System;
using System.IO;
using log4net;
using log4net.Config;
using Helpers.Common;

#endregion

namespace Helpers.Log
{
    /// <summary>
    /// Process-wide entry point for log4net loggers; the first call applies configuration from the
    /// application's own config file, later calls only fetch loggers.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Not synchronized, so two threads making the first call together may both run the
        /// configuration step.
        /// </summary>
        private static bool configured;

        public static ILog GetLogger(string loggerName)
        {
            if (!configured)
            {
                string log4NetConfigFilename;

                //Find a web.config first, or exe.config
                var fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "web.config");
                // A web.config in the base directory wins over the executable's own ".config" file
                // next to it.
                log4NetConfigFilename = File.Exists(fileName)
                    ? fileName
                    : Helper.GetExecutingExePath() + AppDomain.CurrentDomain.FriendlyName + ".config";

                // ConfigureAndWatch also reapplies the settings whenever the file changes on disk,
                // so edits take effect without a restart.
                XmlConfigurator.ConfigureAndWatch(new FileInfo(log4NetConfigFilename));
                configured = true;
            }
            return LogManager.GetLogger(loggerName);
        }

        /// <summary>
        /// Let the system now that the application has already created 1 or more loggers configurations
        /// and the GetLogger overloaded should NOT search for *.config to apply
        /// </summary>
        public static void ConfirmConfiguration()
        {
            // Setting this before the first GetLogger call keeps GetLogger from loading a config
            // file over configuration the application already applied.
            configured = true;
        }
    }
}
