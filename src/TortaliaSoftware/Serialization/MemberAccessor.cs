using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// Reads and writes one persisted member (public field or settable public property) of a type.
    /// </summary>
    internal sealed class MemberAccessor
    {
        private static readonly ConcurrentDictionary<Type, List<MemberAccessor>> _cache = new ConcurrentDictionary<Type, List<MemberAccessor>>();
        private readonly FieldInfo _field;
        private readonly PropertyInfo _property;

        private MemberAccessor(MemberInfo member)
        {
            Member = member;
            Name = member.Name;
            _field = member as FieldInfo;
            _property = member as PropertyInfo;
            MemberType = _field != null ? _field.FieldType : _property.PropertyType;
        }

        /// <summary>
        /// The member's name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The declared type of the field or property.
        /// </summary>
        public Type MemberType { get; }

        /// <summary>
        /// The underlying field or property.
        /// </summary>
        public MemberInfo Member { get; }

        /// <summary>
        /// Gets the member's value from an instance.
        /// </summary>
        public object GetValue(object instance)
        {
            return _field != null ? _field.GetValue(instance) : _property.GetValue(instance);
        }

        /// <summary>
        /// Sets the member's value on an instance (a boxed struct is changed in its box).
        /// </summary>
        public void SetValue(object instance, object value)
        {
            if (_field != null)
            {
                _field.SetValue(instance, value);
            }
            else
            {
                _property.SetValue(instance, value);
            }
        }

        /// <summary>
        /// The persisted members of a type, base class members first, each level in declaration order:
        /// public instance fields, then public instance properties with a public getter and any setter,
        /// no indexers, nothing marked [XmlIgnore]. A member redeclared in a derived class replaces the base one.
        /// </summary>
        internal static List<MemberAccessor> GetMembers(Type type)
        {
            return _cache.GetOrAdd(type, Build);
        }

        private static List<MemberAccessor> Build(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            var result = new List<MemberAccessor>();
            var positions = new Dictionary<string, int>();
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            foreach (var t in chain)
            {
                var fields = t.GetFields(flags).OrderBy(f => f.MetadataToken).Cast<MemberInfo>();
                var properties = t.GetProperties(flags)
                    .Where(p => p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod(true) != null)
                    .OrderBy(p => p.MetadataToken);
                foreach (var member in fields.Concat(properties))
                {
                    if (member.IsDefined(typeof(XmlIgnoreAttribute), true))
                    {
                        continue;
                    }
                    var accessor = new MemberAccessor(member);
                    if (positions.TryGetValue(member.Name, out var index))
                    {
                        result[index] = accessor;
                    }
                    else
                    {
                        positions[member.Name] = result.Count;
                        result.Add(accessor);
                    }
                }
            }
            return result;
        }
    }
}
