// Stand-in for the maker's Dial.Infrastructure.Logging library: a logger writing timestamped lines to a text file.
using System;
using System.Globalization;

namespace Dial.Infrastructure.Logging.Impl
{
    internal class TextLogger : ILogger
    {
        private readonly string _name;
        private readonly Action<string> _write;

        public TextLogger(string name, Action<string> write)
        {
            _name = name;
            _write = write;
        }

        public void Info(string message)
        {
            Write("INFO", message);
        }

        public void Error(string message)
        {
            Write("ERROR", message);
        }

        public void Error(Exception exception)
        {
            Write("ERROR", Convert.ToString(exception));
        }

        public void Error(Exception exception, string message)
        {
            Write("ERROR", message + Environment.NewLine + exception);
        }

        private void Write(string level, string message)
        {
            string stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
            _write(string.Format("{0} [{1}] {2}: {3}", stamp, level, _name, message));
        }
    }
}
