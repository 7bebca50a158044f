// Stand-in for the maker's Dial.Infrastructure.Logging library: loggers appending their lines at once to one text file.
using System.IO;

namespace Dial.Infrastructure.Logging.Impl
{
    public class SimpleTextLoggerFactory : ILoggerFactory
    {
        private readonly string _logFilePath;
        private readonly object _sync = new object();

        public SimpleTextLoggerFactory(string logFilePath)
        {
            _logFilePath = Path.GetFullPath(logFilePath);
        }

        public ILogger CreateForType<T>()
        {
            return new TextLogger(typeof(T).FullName, Append);
        }

        private void Append(string line)
        {
            lock (_sync)
            {
                File.AppendAllText(_logFilePath, line + System.Environment.NewLine);
            }
        }
    }
}
