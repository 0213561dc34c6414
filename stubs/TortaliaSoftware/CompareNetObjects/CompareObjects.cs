// Stand-in for an outside object comparison library that cannot be had here: only the members the tests call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace TortaliaSoftware.CompareNetObjects
{
    /// <summary>
    /// Compares two object graphs deeply: runtime types, simple values, dictionary and list items in
    /// order, then public properties and fields. A pair of objects met again counts as equal, so
    /// cycles end.
    /// </summary>
    public class CompareObjects
    {
        private readonly List<string> _differences = new List<string>();
        private readonly HashSet<(object, object)> _visited = new HashSet<(object, object)>(new PairComparer());

        /// <summary>
        /// Differences after which a comparison stops collecting more.
        /// </summary>
        public int MaxDifferences { get; set; } = 1;

        /// <summary>
        /// The differences found by the last Compare, one a line, each with its path.
        /// </summary>
        public string DifferencesString
        {
            // Each line here reads as the path and the two values; the library words its
            // differences another way, so this text should not be matched against the library's
            // output.
            get { return string.Join(Environment.NewLine, _differences); }
        }

        /// <summary>
        /// True when the two graphs hold the same values.
        /// </summary>
        public bool Compare(object a, object b)
        {
            _differences.Clear();
            _visited.Clear();
            object sample = a ?? b;
            CompareValues(a, b, sample == null ? string.Empty : sample.GetType().Name.Split('`')[0]);
            return _differences.Count == 0;
        }

        private void CompareValues(object a, object b, string path)
        {
            if (_differences.Count >= MaxDifferences || ReferenceEquals(a, b))
            {
                return;
            }

            if (a == null || b == null)
            {
                AddDifference(path, Show(a), Show(b));
                return;
            }

            Type type = a.GetType();
            if (type != b.GetType())
            {
                AddDifference(path, "type " + type, "type " + b.GetType());
                return;
            }

            if (IsSimple(type))
            {
                if (!a.Equals(b))
                {
                    AddDifference(path, Show(a), Show(b));
                }

                return;
            }

            if (!type.IsValueType && !_visited.Add((a, b)))
            {
                return;
            }

            if (a is IDictionary dictionaryA)
            {
                CompareDictionaries(dictionaryA, (IDictionary)b, path);
            }
            else if (a is IEnumerable enumerableA)
            {
                CompareLists(enumerableA, (IEnumerable)b, path);
            }
            else
            {
                CompareMembers(a, b, type, path);
            }
        }

        private void CompareDictionaries(IDictionary a, IDictionary b, string path)
        {
            if (a.Count != b.Count)
            {
                AddDifference(path + ".Count", a.Count.ToString(), b.Count.ToString());
                return;
            }

            IDictionaryEnumerator entriesA = a.GetEnumerator();
            IDictionaryEnumerator entriesB = b.GetEnumerator();
            while (entriesA.MoveNext() && entriesB.MoveNext())
            {
                string itemPath = path + "[" + Show(entriesA.Key) + "]";
                CompareValues(entriesA.Key, entriesB.Key, itemPath + ".Key");
                CompareValues(entriesA.Value, entriesB.Value, itemPath);
            }
        }

        private void CompareLists(IEnumerable a, IEnumerable b, string path)
        {
            List<object> itemsA = a.Cast<object>().ToList();
            List<object> itemsB = b.Cast<object>().ToList();
            if (itemsA.Count != itemsB.Count)
            {
                AddDifference(path + ".Count", itemsA.Count.ToString(), itemsB.Count.ToString());
                return;
            }

            for (int i = 0; i < itemsA.Count; i++)
            {
                CompareValues(itemsA[i], itemsB[i], path + "[" + i + "]");
            }
        }

        private void CompareMembers(object a, object b, Type type, string path)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetGetMethod() == null || property.GetIndexParameters().Length > 0)
                {
                    continue;
                }

                object valueA;
                object valueB;
                try
                {
                    valueA = property.GetValue(a);
                    valueB = property.GetValue(b);
                }
                catch (Exception)
                {
                    // A property that throws is left out of the comparison.
                    continue;
                }

                CompareValues(valueA, valueB, path + "." + property.Name);
            }

            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                CompareValues(field.GetValue(a), field.GetValue(b), path + "." + field.Name);
            }
        }

        private void AddDifference(string path, string valueA, string valueB)
        {
            _differences.Add(path + ": " + valueA + " != " + valueB);
        }

        private static bool IsSimple(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(DateTimeOffset) || type == typeof(TimeSpan)
                || type == typeof(Guid);
        }

        private static string Show(object value)
        {
            return value == null ? "(null)" : value.ToString();
        }

        /// <summary>
        /// Matches pairs of objects by reference, whatever their Equals says.
        /// </summary>
        private sealed class PairComparer : IEqualityComparer<(object, object)>
        {
            public bool Equals((object, object) x, (object, object) y)
            {
                return ReferenceEquals(x.Item1, y.Item1) && ReferenceEquals(x.Item2, y.Item2);
            }

            public int GetHashCode((object, object) pair)
            {
                return RuntimeHelpers.GetHashCode(pair.Item1) * 31 + RuntimeHelpers.GetHashCode(pair.Item2);
            }
        }
    }
}
