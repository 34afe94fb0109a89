/*
 * Presents a Newtonsoft JArray as a typed list without copying it. Each read converts the stored
 * token to T on every access, and each write converts T back to a token, so edits land in the same
 * JArray the owning configuration object holds. The non-generic base keeps the conversion helpers,
 * so ConfigPropertyBase can recognise any ConfigArray and reach its Source whatever the element
 * type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Tunnel.Model.Tunnel.Hydra.Config
{
    internal abstract class ConfigArray
    {
        protected ConfigArray(JArray source)
        {
            Source = source;
        }

        internal JArray Source { get; }

        /// <summary>
        /// Maps a token to T. A missing token or JSON null gives default(T). ConfigPropertyBase
        /// subclasses are constructed around the token, which must be a JObject or the cast throws.
        /// Everything else goes through Convert.ChangeType.
        /// </summary>
        protected static T ToObject<T>([AllowNull] JToken item)
        {
            if ((item == null) || (item.Type == JTokenType.Null))
            {
                /* 戻り値型が値型（Value type）の場合。
                 * "null"を"T"に変換しようとすると、InvalidCastExceptionが発生する。
                 */
                return default;
            }

            if (typeof(T).IsSubclassOf(typeof(ConfigPropertyBase)))
            {
                return (T)Activator.CreateInstance(typeof(T), (JObject)item)!;
            }

            var ret = Convert.ChangeType(item, typeof(T));
            // A null result becomes a FormatException for value types and is passed on as null for
            // reference types.
            if (ret == null)
            {
                if (typeof(T).IsValueType)
                {
                    throw new FormatException($"Cannot convert {typeof(T).FullName} to Null");
                }
                else
                { /* 戻り値型が参照型（Reference type）の場合 */
                    return default;
                }
            }
            return (T)ret;
        }

        /// <summary>
        /// Inverse of ToObject: wrapped config objects and arrays hand back their own Source token
        /// rather than a serialized copy, and other values are serialized with JToken.FromObject.
        /// </summary>
        protected static JToken? ToToken<T>([AllowNull] T value)
        {
            if (value == null)
            {
                return null;
            }

            if (value is ConfigPropertyBase property)
            {
                return property.Source;
            }

            if (value is ConfigArray array)
            {
                return array.Source;
            }

            return JToken.FromObject(value);
        }
    }

    internal sealed class ConfigArray<T> : ConfigArray, IConfigArray<T>
    {
        internal ConfigArray()
            : base(new JArray())
        {
        }

        internal ConfigArray(JArray source)
            : base(source)
        {
        }

        internal ConfigArray(string source)
            : base(JArray.Parse(source))
        {
        }

        /// <summary>
        /// Each item is converted one at a time through Add into a fresh JArray.
        /// </summary>
        internal ConfigArray(IEnumerable<T> source)
            : this()
        {
            foreach (var item in source)
            {
                Add(item);
            }
        }

        public int Count => Source.Count;
        public bool IsReadOnly => false;

        [DisallowNull]
        public T this[int index]
        {
            get => ToObject<T>(Source[index]);
            set => Source[index] = ToToken(value)!;
        }

        public void Add(T item) => Source.Add(ToToken(item));

        public void Clear() => Source.Clear();

        public void CopyTo(T[] array, int arrayIndex)
        {
            // Copies Source.Count items starting at arrayIndex with no length check, so a target
            // that is too short throws IndexOutOfRangeException part way through, with the earlier
            // slots already written.
            for (var i = 0; i < Source.Count; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public IEnumerator<T> GetEnumerator() => new Enumerator(Source);

        public void Insert(int index, [DisallowNull] T item)
        {
            Source.Insert(index, ToToken(item)!);
        }

        public void RemoveAt(int index)
        {
            Source.RemoveAt(index);
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// Reads the live JArray by position with no version check, so items added or removed
        /// during a loop change what later MoveNext calls see instead of causing a throw.
        /// </summary>
        private sealed class Enumerator : IEnumerator<T>
        {
            private readonly JArray source;
            private int index = -1;

            internal Enumerator(JArray source)
            {
                this.source = source;
            }

            public T Current
            {
                get
                {
                    // Current is valid only after a MoveNext that returned true; before the first
                    // call or past the end it throws.
                    if ((index < 0) || (index >= source.Count))
                    {
                        throw new ArgumentOutOfRangeException(nameof(index), index, "Current is out of range collection.");
                    }
                    return ToObject<T>(source[index]);
                }
            }

            object IEnumerator.Current => Current!;

            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                index += 1;
                return (index < source.Count);
            }

            public void Reset()
            {
                index = -1;
            }
        }
    }
}
