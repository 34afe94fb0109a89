/*
 * Presents a Newtonsoft JArray as a typed, editable list without copying it: every read converts
 * the stored JToken to T, and every write converts T back to a token. The non-generic base holds
 * the array and both conversions, which the generic class and its enumerator share.
 * ConfigPropertyBase and ConfigArray values are stored as their own Source token, and other values
 * go through JToken.FromObject on write and Convert.ChangeType on read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnifiedSDK.Tunnel.Model.Configuration;

internal abstract class ConfigArray
{
    protected ConfigArray(JArray source)
    {
        this.Source = source;
    }

    internal JArray Source { get; }

    protected static T ToObject<T>(JToken item)
    {
        // A missing token and a JSON null both give default, so a null entry in an int array reads
        // as 0.
        if (item == null || item.Type == JTokenType.Null)
        {
            return default;
        }

        // IsSubclassOf is false for ConfigPropertyBase itself, so only derived types take this
        // path; the cast requires the item to be a JObject, and T needs a constructor that accepts
        // one.
        if (typeof(T).IsSubclassOf(typeof(ConfigPropertyBase)))
        {
            return (T)Activator.CreateInstance(typeof(T), (JObject)item);
        }

        var obj = Convert.ChangeType(item, typeof(T));

        if (obj is null)
        {
            if (typeof(T).IsValueType)
            {
                throw new FormatException("Cannot convert " + typeof(T).FullName + " to Null");
            }

            return default;
        }

        return (T)obj;
    }

    protected static JToken ToToken<T>(T value)
    {
        if (value is null)
        {
            return null;
        }

        // Wrapper values are stored as the token they wrap, not serialized again.
        if (value is ConfigPropertyBase cpb)
        {
            return cpb.Source;
        }

        if (value is ConfigArray ca)
        {
            return ca.Source;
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

    /// <summary>
    /// Parses the text as a JSON array; text that is not an array makes JArray.Parse throw.
    /// </summary>
    internal ConfigArray(string source)
        : base(JArray.Parse(source))
    {
    }

    /// <summary>
    /// Copies the items into a fresh JArray one at a time through Add, so the given sequence is not
    /// kept.
    /// </summary>
    internal ConfigArray(IEnumerable<T> source)
        : this()
    {
        foreach (var item in source)
        {
            this.Add(item);
        }
    }

    public int Count => this.Source.Count;

    public bool IsReadOnly => false;

    public T this[int index]
    {
        // Each read converts again, so for wrapper types two reads of the same index give two
        // separate objects.
        get => ToObject<T>(this.Source[index]);
        set => this.Source[index] = ToToken(value);
    }

    public void Add(T item)
    {
        this.Source.Add(ToToken(item));
    }

    public void Clear()
    {
        this.Source.Clear();
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        // Writes Count items starting at arrayIndex: with 3 items and arrayIndex 2 it fills
        // array[2], array[3] and array[4].
        for (var i = 0; i < this.Count; i++)
        {
            array[arrayIndex + i] = this[i];
        }
    }

    public IEnumerator<T> GetEnumerator()
    {
        return new Enumerator(this.Source);
    }

    public void Insert(int index, T item)
    {
        this.Source.Insert(index, ToToken(item));
    }

    public void RemoveAt(int index)
    {
        this.Source.RemoveAt(index);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    /// <summary>
    /// Reads the live JArray instead of a snapshot, so changes made to the array during enumeration
    /// show up in later items.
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
                // Current throws both before the first MoveNext and after MoveNext has returned
                // false.
                if (this.index < 0 || this.index >= this.source.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(this.index), this.index, "Current is out of range collection.");
                }

                return ToObject<T>(this.source[this.index]);
            }
        }

        object IEnumerator.Current => this.Current;

        public void Dispose()
        {
            // Nothing to dispose.
        }

        public bool MoveNext()
        {
            this.index++;

            return this.index < this.source.Count;
        }

        public void Reset()
        {
            this.index = -1;
        }
    }
}
