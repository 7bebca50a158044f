// Stand-in for the maker's Dial.Data.OleDatabases library: the parameters of one Access SQL
// statement; the string indexer finds a parameter by its placeholder name.
using System.Collections.Generic;
using System.Linq;

namespace Dial.Data.OleDatabases
{
    public class OleDatabaseCommandParameterCollection<T> : List<T> where T : OleDatabaseCommandParameter
    {
        public T this[string name]
        {
            get
            {
                var key = OleDatabaseCommandParameter.Normalise(name);
                var found = this.FirstOrDefault(p => OleDatabaseCommandParameter.Normalise(p.Name) == key);
                if (found == null)
                    throw new KeyNotFoundException("No parameter named " + name);
                return found;
            }
        }
    }
}
