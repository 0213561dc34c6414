using System.Collections;
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// LINQ to objects over a table. Each enumeration reads a snapshot of the rows with their related
    /// objects, so saving while enumerating is safe.
    /// </summary>
    public class ObjectQuery<T> : IEnumerable<T> where T : class, new()
    {
        private readonly NinjaDbPro _database;

        internal ObjectQuery(NinjaDbPro database)
        {
            _database = database;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _database.LoadAllWithChildren<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
