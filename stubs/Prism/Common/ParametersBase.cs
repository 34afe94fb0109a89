// Stand-in for Prism's Prism.Common.ParametersBase, the key/value list behind NavigationParameters
// and DialogParameters, written from their callers in 014 and 026.
using System.Collections;

namespace Prism.Common;

/// <summary>
/// Keeps entries in insertion order with ordinal key matching, so a repeated key is stored twice
/// and lookups return its first value. TryGetValue converts by type test, then enum parse, then
/// ChangeType.
/// </summary>
public abstract class ParametersBase : IEnumerable<KeyValuePair<string, object?>>
{
    private readonly List<KeyValuePair<string, object?>> entries = new();

    public object? this[string key]
    {
        get
        {
            foreach (var entry in entries)
            {
                if (string.Equals(entry.Key, key, StringComparison.Ordinal))
                    return entry.Value;
            }

            return null;
        }
    }

    public int Count => entries.Count;

    public IEnumerable<string> Keys => entries.Select(e => e.Key);

    public void Add(string key, object? value) => entries.Add(new KeyValuePair<string, object?>(key, value));

    public bool ContainsKey(string key) => entries.Any(e => string.Equals(e.Key, key, StringComparison.Ordinal));

    /// <summary>The value under key as a T; default(T) when the key is missing.</summary>
    public T GetValue<T>(string key)
    {
        return TryGetValue(key, out T value) ? value : default!;
    }

    public bool TryGetValue<T>(string key, out T value)
    {
        foreach (var entry in entries)
        {
            if (string.Equals(entry.Key, key, StringComparison.Ordinal))
            {
                value = Convert<T>(entry.Value);
                return true;
            }
        }

        value = default!;
        return false;
    }

    private static T Convert<T>(object? value)
    {
        if (value is null)
            return default!;
        if (value is T typed)
            return typed;

        var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
        if (target.IsEnum)
            return (T)(value is string name ? Enum.Parse(target, name) : Enum.ToObject(target, value));

        return (T)System.Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
    }

    public IEnumerator<KeyValuePair<string, object?>> GetEnumerator() => entries.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
}
