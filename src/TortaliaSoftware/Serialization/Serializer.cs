using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
#if WINDOWS
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
#endif

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// Binary, self-describing serializer. Every value carries a type tag, so data reads back without its
    /// declared type; objects are written as lists of named members and matched by name when read back.
    /// A class instance met twice in one call is written once and read back as one instance.
    /// </summary>
    public class Serializer
    {
        private enum Tag : byte
        {
            Null, False, True, Byte, SByte, Int16, UInt16, Int32, UInt32, Int64, UInt64, Single, Double, Decimal,
            Char, String, Chars, DateTime, TimeSpan, Guid, DateTimeOffset, Enum, Bytes, Collection, Dictionary,
            Object, Struct, Reference, Bitmap
        }

        private static readonly object _skip = new object();
        private static readonly UTF8Encoding _strictUtf8 = new UTF8Encoding(false, true);
        private static readonly ConcurrentDictionary<Type, string> _typeNames = new ConcurrentDictionary<Type, string>();
        private static readonly ConcurrentDictionary<string, Type> _types = new ConcurrentDictionary<string, Type>();
        private static readonly ConcurrentDictionary<Type, Dictionary<string, MemberAccessor>> _memberMaps =
            new ConcurrentDictionary<Type, Dictionary<string, MemberAccessor>>();
        private static readonly ConcurrentDictionary<(Tag, Type, Type), Type> _concrete = new ConcurrentDictionary<(Tag, Type, Type), Type>();
        private static readonly ConcurrentDictionary<(Type, Type), Type[]> _genericArguments = new ConcurrentDictionary<(Type, Type), Type[]>();
        private static readonly Regex _assemblyDetails = new Regex(@", (Version|Culture|PublicKeyToken)=[^,\]]*", RegexOptions.Compiled);

        /// <summary>
        /// Serializes an object as the list of its persisted members.
        /// </summary>
        public byte[] Serialize(object value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }
            var writer = new Writer(value);
            writer.WriteFields(Members(value));
            return writer.ToArray();
        }

        /// <summary>
        /// Creates a T and sets each of its members found by name in the data.
        /// </summary>
        public T Deserialize<T>(byte[] data)
        {
            return (T)Deserialize(typeof(T), data);
        }

        /// <summary>
        /// Creates an instance of the type and sets each of its members found by name in the data; members the
        /// data lacks keep their default, members the type lacks are skipped.
        /// </summary>
        public object Deserialize(Type type, byte[] data)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            var instance = Create(type) ?? throw new ArgumentException("Cannot create an instance of " + type, nameof(type));
            var reader = new Reader(data, instance);
            reader.ReadFields(instance);
            return instance;
        }

        /// <summary>
        /// Serializes a list of named values: a count, then each name and its tagged value.
        /// </summary>
        public byte[] SerializeFields(IEnumerable<KeyValuePair<string, object>> fields)
        {
            var writer = new Writer(null);
            writer.WriteFields(fields);
            return writer.ToArray();
        }

        /// <summary>
        /// Reads a list written by SerializeFields (or Serialize). fieldType gives each name's target type;
        /// null skips the value. A value that is null for a non-nullable value type, or that cannot be converted
        /// to the target type, is left out of the result.
        /// </summary>
        public Dictionary<string, object> DeserializeFields(byte[] data, Func<string, Type> fieldType)
        {
            var reader = new Reader(data, null);
            var result = new Dictionary<string, object>();
            for (int i = 0, count = reader.In.Read7BitEncodedInt(); i < count; i++)
            {
                var name = reader.ReadName();
                var type = fieldType(name);
                var value = reader.ReadValue(type);
                if (type != null && value != _skip)
                {
                    result[name] = value;
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes a sequence of values as a count then each tagged value (no type name for the sequence).
        /// </summary>
        internal byte[] SerializeValues(IEnumerable<object> values)
        {
            var writer = new Writer(null);
            var list = values.ToList();
            writer.Out.Write7BitEncodedInt(list.Count);
            foreach (var value in list)
            {
                writer.WriteValue(value);
            }
            return writer.ToArray();
        }

        /// <summary>
        /// Reads a sequence written by SerializeValues, each value as its stored type.
        /// </summary>
        internal List<object> DeserializeValues(byte[] data)
        {
            var reader = new Reader(data, null);
            var count = reader.In.Read7BitEncodedInt();
            var result = new List<object>(count);
            for (var i = 0; i < count; i++)
            {
                result.Add(reader.ReadValue(null));
            }
            return result;
        }

        private static IEnumerable<KeyValuePair<string, object>> Members(object value)
        {
            return MemberAccessor.GetMembers(value.GetType()).Select(m => new KeyValuePair<string, object>(m.Name, m.GetValue(value)));
        }

        private static Dictionary<string, MemberAccessor> MemberMap(Type type)
        {
            return _memberMaps.GetOrAdd(type, t => MemberAccessor.GetMembers(t).ToDictionary(m => m.Name));
        }

        /// <summary>
        /// The type's assembly-qualified name without version, culture and key.
        /// </summary>
        internal static string TypeName(Type type)
        {
            return _typeNames.GetOrAdd(type, t => _assemblyDetails.Replace(t.AssemblyQualifiedName, string.Empty));
        }

        /// <summary>
        /// The type of a name given by TypeName, looked up in the loaded assemblies first; null if not found.
        /// </summary>
        internal static Type ResolveType(string name)
        {
            if (_types.TryGetValue(name, out var type))
            {
                return type;
            }
            type = Type.GetType(name, FindAssembly, null, false);
            return type == null ? null : _types.GetOrAdd(name, type);
        }

        private static Assembly FindAssembly(AssemblyName name)
        {
            try
            {
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name) ?? Assembly.Load(name);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static object Create(Type type)
        {
            if (type == null || type.IsAbstract || type.IsInterface || type.IsArray || type.ContainsGenericParameters)
            {
                return null;
            }
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }

        private static object Default(Type type)
        {
            return type != null && type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
        }

        /// <summary>
        /// Converts a read value to the target type; gives _skip when it cannot (null for a non-nullable value type).
        /// </summary>
        private static object ConvertTo(object value, Type target)
        {
            if (value == null)
            {
                return Default(target) == null ? null : _skip;
            }
            if (target == null || target.IsInstanceOfType(value))
            {
                return value;
            }
            var type = Nullable.GetUnderlyingType(target) ?? target;
            try
            {
                if (type.IsEnum)
                {
                    return value is string text ? Enum.Parse(type, text) : Enum.ToObject(type, value);
                }
                if (value is IConvertible && (type.IsPrimitive || type == typeof(decimal) || type == typeof(string)))
                {
                    return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is InvalidCastException || e is FormatException || e is OverflowException || e is ArgumentException)
            {
            }
            return _skip;
        }

        /// <summary>
        /// Chooses the type to build for a stored collection, dictionary or object: the stored type when it
        /// resolves and fits the target, else the target (interfaces mapped to List/Dictionary), else a fallback.
        /// </summary>
        private static Type Concrete(Tag tag, Type stored, Type target)
        {
            return _concrete.GetOrAdd((tag, stored, target), key => ChooseConcrete(key.Item1, key.Item2, key.Item3));
        }

        private static Type ChooseConcrete(Tag tag, Type stored, Type target)
        {
            var type = target == null ? null : Nullable.GetUnderlyingType(target) ?? target;
            var loose = type == null || type == typeof(object);
            if (loose || (stored != null && type.IsAssignableFrom(stored)))
            {
                type = stored;
            }
            if (type != null && type.IsInterface && type.IsGenericType)
            {
                var args = type.GetGenericArguments();
                var candidate = args.Length == 1 ? typeof(List<>).MakeGenericType(args) : args.Length == 2 ? typeof(Dictionary<,>).MakeGenericType(args) : null;
                if (candidate != null && type.IsAssignableFrom(candidate))
                {
                    type = candidate;
                }
            }
            var fits = type != null && !type.IsAbstract && !type.IsInterface && (tag == Tag.Collection
                ? typeof(IEnumerable).IsAssignableFrom(type) && type != typeof(string) && !typeof(IDictionary).IsAssignableFrom(type)
                : tag == Tag.Dictionary ? typeof(IDictionary).IsAssignableFrom(type) : !typeof(IEnumerable).IsAssignableFrom(type));
            if (fits)
            {
                return type;
            }
            var fallback = tag == Tag.Collection ? typeof(List<object>) : tag == Tag.Dictionary ? typeof(Dictionary<object, object>) : null;
            return fallback != null && (loose || target.IsAssignableFrom(fallback)) ? fallback : null;
        }

        private static Type[] GenericArguments(Type type, Type definition)
        {
            return type == null ? null : _genericArguments.GetOrAdd((type, definition), key => key.Item1.GetInterfaces()
                .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == key.Item2)?.GetGenericArguments());
        }

        private sealed class Writer
        {
            private readonly MemoryStream _stream = new MemoryStream();
            private readonly Dictionary<object, int> _references = new Dictionary<object, int>(ReferenceEqualityComparer.Instance);
            private readonly Dictionary<string, int> _names = new Dictionary<string, int>();

            internal Writer(object root)
            {
                Out = new BinaryWriter(_stream, Encoding.UTF8);
                _references.Add(root ?? new object(), 0);
            }

            internal BinaryWriter Out { get; }

            internal byte[] ToArray()
            {
                Out.Flush();
                return _stream.ToArray();
            }

            internal void WriteFields(IEnumerable<KeyValuePair<string, object>> fields)
            {
                var list = fields.ToList();
                Out.Write7BitEncodedInt(list.Count);
                foreach (var field in list)
                {
                    WriteName(field.Key);
                    WriteValue(field.Value);
                }
            }

            /// <summary>
            /// Writes a name (member or type) once per call; later uses write its number.
            /// </summary>
            private void WriteName(string name)
            {
                if (_names.TryGetValue(name, out var index))
                {
                    Out.Write7BitEncodedInt(index + 1);
                    return;
                }
                _names.Add(name, _names.Count);
                Out.Write7BitEncodedInt(0);
                Out.Write(name);
            }

            private void Put(Tag tag)
            {
                Out.Write((byte)tag);
            }

            internal void WriteValue(object value)
            {
                if (value == null)
                {
                    Put(Tag.Null);
                    return;
                }
                var type = value.GetType();
                if (type.IsEnum)
                {
                    Put(Tag.Enum);
                    WriteName(TypeName(type));
                    WriteValue(Convert.ChangeType(value, Enum.GetUnderlyingType(type), CultureInfo.InvariantCulture));
                    return;
                }
                switch (value)
                {
                    case bool b: Put(b ? Tag.True : Tag.False); return;
                    case byte v: Put(Tag.Byte); Out.Write(v); return;
                    case sbyte v: Put(Tag.SByte); Out.Write(v); return;
                    case short v: Put(Tag.Int16); Out.Write(v); return;
                    case ushort v: Put(Tag.UInt16); Out.Write(v); return;
                    case int v: Put(Tag.Int32); Out.Write(v); return;
                    case uint v: Put(Tag.UInt32); Out.Write(v); return;
                    case long v: Put(Tag.Int64); Out.Write(v); return;
                    case ulong v: Put(Tag.UInt64); Out.Write(v); return;
                    case float v: Put(Tag.Single); Out.Write(v); return;
                    case double v: Put(Tag.Double); Out.Write(v); return;
                    case decimal v: Put(Tag.Decimal); Out.Write(v); return;
                    case char v: Put(Tag.Char); Out.Write((ushort)v); return;
                    case string v: WriteString(v); return;
                    case DateTime v: Put(Tag.DateTime); Out.Write(v.Ticks); Out.Write((byte)v.Kind); return;
                    case TimeSpan v: Put(Tag.TimeSpan); Out.Write(v.Ticks); return;
                    case Guid v: Put(Tag.Guid); Out.Write(v.ToByteArray()); return;
                    case DateTimeOffset v: Put(Tag.DateTimeOffset); Out.Write(v.Ticks); Out.Write(v.Offset.Ticks); return;
                    case byte[] v: Put(Tag.Bytes); Out.Write7BitEncodedInt(v.Length); Out.Write(v); return;
                }
                if (!type.IsValueType)
                {
                    if (_references.TryGetValue(value, out var id))
                    {
                        Put(Tag.Reference);
                        Out.Write7BitEncodedInt(id);
                        return;
                    }
                    _references.Add(value, _references.Count);
                }
#if WINDOWS
                if (value is WriteableBitmap bitmap)
                {
                    var stride = (bitmap.PixelWidth * bitmap.Format.BitsPerPixel + 7) / 8;
                    var pixels = new byte[stride * bitmap.PixelHeight];
                    bitmap.CopyPixels(pixels, stride, 0);
                    Put(Tag.Bitmap);
                    Out.Write(bitmap.PixelWidth);
                    Out.Write(bitmap.PixelHeight);
                    Out.Write(bitmap.DpiX);
                    Out.Write(bitmap.DpiY);
                    Out.Write(bitmap.Format.ToString());
                    Out.Write7BitEncodedInt(pixels.Length);
                    Out.Write(pixels);
                    return;
                }
#endif
                if (!type.IsValueType && value is IDictionary dictionary)
                {
                    Put(Tag.Dictionary);
                    WriteName(TypeName(type));
                    Out.Write7BitEncodedInt(dictionary.Count);
                    foreach (DictionaryEntry entry in dictionary)
                    {
                        WriteValue(entry.Key);
                        WriteValue(entry.Value);
                    }
                    return;
                }
                if (!type.IsValueType && value is IEnumerable sequence)
                {
                    var items = sequence.Cast<object>().ToList();
                    Put(Tag.Collection);
                    WriteName(TypeName(type));
                    Out.Write7BitEncodedInt(items.Count);
                    items.ForEach(WriteValue);
                    return;
                }
                Put(type.IsValueType ? Tag.Struct : Tag.Object);
                WriteName(TypeName(type));
                WriteFields(Members(value));
            }

            private void WriteString(string value)
            {
                byte[] bytes;
                try
                {
                    bytes = _strictUtf8.GetBytes(value);
                }
                catch (EncoderFallbackException)
                {
                    // Lone surrogates do not survive UTF-8: keep the UTF-16 code units.
                    Put(Tag.Chars);
                    Out.Write7BitEncodedInt(value.Length);
                    foreach (var c in value)
                    {
                        Out.Write((ushort)c);
                    }
                    return;
                }
                Put(Tag.String);
                Out.Write7BitEncodedInt(bytes.Length);
                Out.Write(bytes);
            }
        }

        private sealed class Reader
        {
            private readonly List<object> _references = new List<object>();
            private readonly List<string> _names = new List<string>();

            internal Reader(byte[] data, object root)
            {
                In = new BinaryReader(new MemoryStream(data ?? throw new ArgumentNullException(nameof(data))), Encoding.UTF8);
                _references.Add(root);
            }

            internal BinaryReader In { get; }

            internal string ReadName()
            {
                var index = In.Read7BitEncodedInt();
                if (index > 0)
                {
                    return _names[index - 1];
                }
                var name = In.ReadString();
                _names.Add(name);
                return name;
            }

            /// <summary>
            /// Reads the members of an object and sets those the instance has (null instance: skip them all).
            /// </summary>
            internal void ReadFields(object instance)
            {
                var members = instance == null ? null : MemberMap(instance.GetType());
                for (int i = 0, count = In.Read7BitEncodedInt(); i < count; i++)
                {
                    var name = ReadName();
                    if (members != null && members.TryGetValue(name, out var member))
                    {
                        var value = ReadValue(member.MemberType);
                        if (value != _skip)
                        {
                            member.SetValue(instance, value);
                        }
                    }
                    else
                    {
                        ReadValue(null);
                    }
                }
            }

            /// <summary>
            /// Reads one tagged value converted to the target type (null or object: as stored); _skip when it
            /// does not fit the target.
            /// </summary>
            internal object ReadValue(Type target)
            {
                var tag = (Tag)In.ReadByte();
                object value;
                switch (tag)
                {
                    case Tag.Null: value = null; break;
                    case Tag.False: value = false; break;
                    case Tag.True: value = true; break;
                    case Tag.Byte: value = In.ReadByte(); break;
                    case Tag.SByte: value = In.ReadSByte(); break;
                    case Tag.Int16: value = In.ReadInt16(); break;
                    case Tag.UInt16: value = In.ReadUInt16(); break;
                    case Tag.Int32: value = In.ReadInt32(); break;
                    case Tag.UInt32: value = In.ReadUInt32(); break;
                    case Tag.Int64: value = In.ReadInt64(); break;
                    case Tag.UInt64: value = In.ReadUInt64(); break;
                    case Tag.Single: value = In.ReadSingle(); break;
                    case Tag.Double: value = In.ReadDouble(); break;
                    case Tag.Decimal: value = In.ReadDecimal(); break;
                    case Tag.Char: value = (char)In.ReadUInt16(); break;
                    case Tag.String: value = Encoding.UTF8.GetString(In.ReadBytes(In.Read7BitEncodedInt())); break;
                    case Tag.Chars: value = new string(Enumerable.Range(0, In.Read7BitEncodedInt()).Select(_ => (char)In.ReadUInt16()).ToArray()); break;
                    case Tag.DateTime: value = new DateTime(In.ReadInt64(), (DateTimeKind)In.ReadByte()); break;
                    case Tag.TimeSpan: value = new TimeSpan(In.ReadInt64()); break;
                    case Tag.Guid: value = new Guid(In.ReadBytes(16)); break;
                    case Tag.DateTimeOffset: value = new DateTimeOffset(In.ReadInt64(), new TimeSpan(In.ReadInt64())); break;
                    case Tag.Bytes: value = In.ReadBytes(In.Read7BitEncodedInt()); break;
                    case Tag.Reference: value = _references[In.Read7BitEncodedInt()]; break;
                    case Tag.Enum:
                        var enumType = ResolveType(ReadName());
                        value = ReadValue(null);
                        if ((target == null || target == typeof(object)) && enumType != null && enumType.IsEnum)
                        {
                            value = Enum.ToObject(enumType, value);
                        }
                        break;
                    case Tag.Bitmap: value = ReadBitmap(); break;
                    case Tag.Collection: case Tag.Dictionary: case Tag.Object: case Tag.Struct:
                        value = ReadComplex(tag, target);
                        break;
                    default: throw new InvalidDataException("Unknown serializer tag " + (byte)tag);
                }
                return ConvertTo(value, target);
            }

            private object ReadComplex(Tag tag, Type target)
            {
                var slot = _references.Count;
                if (tag != Tag.Struct)
                {
                    _references.Add(null);
                }
                var type = Concrete(tag, ResolveType(ReadName()), target);
                if (tag == Tag.Object || tag == Tag.Struct)
                {
                    var instance = Create(type);
                    if (tag == Tag.Object)
                    {
                        _references[slot] = instance;
                    }
                    ReadFields(instance);
                    return instance;
                }
                var count = In.Read7BitEncodedInt();
                if (tag == Tag.Dictionary)
                {
                    var types = GenericArguments(type, typeof(IDictionary<,>)) ?? new[] { typeof(object), typeof(object) };
                    var dictionary = (IDictionary)Create(type);
                    _references[slot] = dictionary;
                    for (var i = 0; i < count; i++)
                    {
                        var key = ReadValue(types[0]);
                        var value = ReadValue(types[1]);
                        if (dictionary != null && key != null && key != _skip)
                        {
                            dictionary[key] = value == _skip ? Default(types[1]) : value;
                        }
                    }
                    return dictionary;
                }
                var elementType = type == null ? null : type.IsArray ? type.GetElementType() : GenericArguments(type, typeof(IEnumerable<>))?[0] ?? typeof(object);
                var collection = type != null && type.IsArray ? Array.CreateInstance(elementType, count) : Create(type);
                _references[slot] = collection;
                var list = collection as IList;
                var add = list == null ? type?.GetMethod("Add", new[] { elementType }) : null;
                for (var i = 0; i < count; i++)
                {
                    var item = ReadValue(elementType);
                    item = item == _skip ? Default(elementType) : item;
                    if (collection is Array array)
                    {
                        array.SetValue(item, i);
                    }
                    else if (list != null)
                    {
                        list.Add(item);
                    }
                    else
                    {
                        add?.Invoke(collection, new[] { item });
                    }
                }
                return collection;
            }

            private object ReadBitmap()
            {
                var slot = _references.Count;
                _references.Add(null);
                int width = In.ReadInt32(), height = In.ReadInt32();
                double dpiX = In.ReadDouble(), dpiY = In.ReadDouble();
                var formatName = In.ReadString();
                var pixels = In.ReadBytes(In.Read7BitEncodedInt());
#if WINDOWS
                var format = (PixelFormat)new PixelFormatConverter().ConvertFromInvariantString(formatName);
                var bitmap = new WriteableBitmap(width, height, dpiX, dpiY, format, null);
                bitmap.WritePixels(new Int32Rect(0, 0, width, height), pixels, (width * format.BitsPerPixel + 7) / 8, 0);
                _references[slot] = bitmap;
                return bitmap;
#else
                return null;
#endif
            }
        }
    }
}
