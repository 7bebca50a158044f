// Stand-in for the maker's Dial.Data.OleDatabases library: one named, typed value for an
// Access SQL statement; it fills the statement's [Name:] placeholder.
using System.Data.OleDb;

namespace Dial.Data.OleDatabases
{
    public class OleDatabaseCommandParameter
    {
        public OleDatabaseCommandParameter(string name, OleDbType type, object value)
        {
            Name = name;
            Type = type;
            Value = value;
        }

        public string Name { get; }

        public OleDbType Type { get; }

        public object Value { get; set; }

        /// <summary>The name as placeholders are matched: without '[', ']' and ':', in lower case.</summary>
        internal static string Normalise(string name)
        {
            return name.Replace("[", string.Empty).Replace("]", string.Empty).Replace(":", string.Empty).Trim().ToLowerInvariant();
        }
    }
}
