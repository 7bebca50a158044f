// Stand-in for the maker's Dial.Infrastructure.Logging library: loggers whose lines a background thread appends to their text file.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Dial.Infrastructure.Logging.Impl
{
    public class AsyncLoggerTextFactory
    {
        private static readonly BlockingCollection<Tuple<string, string>> Lines = new BlockingCollection<Tuple<string, string>>();
        private static readonly Lazy<Thread> Writer = new Lazy<Thread>(StartWriter);

        private readonly string _fileName;

        public AsyncLoggerTextFactory(string fileName)
        {
            _fileName = Path.GetFullPath(fileName);
        }

        public ILogger Create(string name)
        {
            Thread writer = Writer.Value;
            return new TextLogger(name, line => Lines.Add(Tuple.Create(_fileName, line)));
        }

        private static Thread StartWriter()
        {
            var thread = new Thread(WriteLines) { IsBackground = true, Name = "AsyncLoggerText" };
            thread.Start();
            return thread;
        }

        private static void WriteLines()
        {
            foreach (Tuple<string, string> line in Lines.GetConsumingEnumerable())
            {
                try
                {
                    File.AppendAllText(line.Item1, line.Item2 + Environment.NewLine);
                }
                catch (IOException)
                {
                    // a line that cannot be written is dropped; logging never stops the program
                }
            }
        }
    }
}
