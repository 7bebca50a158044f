// Stand-in for the maker's Dial.Infrastructure.Logging library: the logger factory interface its callers use.
namespace Dial.Infrastructure.Logging
{
    public interface ILoggerFactory
    {
        ILogger CreateForType<T>();
    }
}
