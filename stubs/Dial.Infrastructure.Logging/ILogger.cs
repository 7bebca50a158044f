// Stand-in for the maker's Dial.Infrastructure.Logging library: the logger interface its callers use.
using System;

namespace Dial.Infrastructure.Logging
{
    public interface ILogger
    {
        void Info(string message);

        void Error(string message);

        void Error(Exception exception);

        void Error(Exception exception, string message);
    }
}
