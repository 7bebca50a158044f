using System;

using Dial.Infrastructure.Logging;
using Dial.Infrastructure.Logging.Impl;
using System.IO;

namespace SearchTableWorks
{
    public class LoggerFactory
    {
        private static readonly String SimpleTxtLogFileName = @"SearchTableWorks.log";

         public static String LogFilePath;

        /// <summary>
        /// Path to the folder where log files are placed, below the current user's documents folder.
        /// If the folder does not exist, it creates a new one
        /// </summary>
        static LoggerFactory()
        {
            // Runs once before first use of the class. If the folder cannot be created, the
            // exception surfaces as a TypeInitializationException.
            string dataPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            string logFilesPath = Path.Combine(dataPath, @"Lumenwerk Software\Logs");
            
            if (!Directory.Exists(logFilesPath))
            {
                Directory.CreateDirectory(logFilesPath);
            }

            LogFilePath = Path.Combine(logFilesPath, SimpleTxtLogFileName);
        }


        /// <summary>
        /// Initializes the factory with a simple txt logging (log file in the current users folder).
        /// </summary>
        private static ILoggerFactory _instance;

        public static ILoggerFactory Instance
        {
            get
            {
                // The default file logger is created on first access only if no factory was set.
                // Changing LogFilePath before then redirects it.
                return _instance ?? (_instance = new SimpleTextLoggerFactory(LogFilePath));
            }
        }

        /// <summary>
        /// Sets the LoggerFactoy with a new one
        /// </summary>
        /// <param name="loggerFactory"></param>
        public static void SetLoggerFactory(ILoggerFactory loggerFactory)
        {
            // Passing null makes the next Instance access create the default logger again.
            _instance = loggerFactory;
        }
    }
}
