/*
 * Wraps a value that may be absent; the constructor sets HasValue, while the shared None instance
 * reports HasValue false and Value at its default.
 */
namespace Dial.Catalogues.SearchTableRx
{
    [System.Serializable]
    public class Option<T>
    {
        public static readonly Option<T> None = new Option<T>();

        public Option(T value)
        {
            HasValue = true;
            Value = value;
        }

        private Option()
        {
            HasValue = false;
        }

        public bool HasValue { get; private set; }

        public T Value { get; private set; }
    }
}
