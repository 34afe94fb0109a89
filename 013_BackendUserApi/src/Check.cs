using System;

namespace Backend.UserApi;

/// <summary>
/// Utility class to verify pre-conditions in class constructors or methods.
/// </summary>
internal static class Check
{
    /// <summary>
    /// Check that the provided parameter is not null.
    /// </summary>
    /// <param name="value">The value of the parameter.</param>
    /// <param name="parameterName">The name of the parameter.</param>
    /// <typeparam name="T">The type of the parameter.</typeparam>
    /// <exception cref="ArgumentNullException">Thrown when the value parameter is null.</exception>
    internal static void NotNull<T>(T value, string parameterName)
    {
        // Using == null on an unconstrained T means value types are never null, so this check
        // never throws for them. Nullable values are caught only when they have no value.
        if (value == null)
        {
            throw new ArgumentNullException(parameterName);
        }
    }

    /// <summary>
    /// Check that the provided instance is not disposed.
    /// </summary>
    /// <param name="value">The instance to check.</param>
    /// <param name="typeName">The name of the type.</param>
    /// <typeparam name="T">The type of the instance.</typeparam>
    /// <exception cref="ObjectDisposedException">Thrown when the value parameter is null.</exception>
    internal static void NotDisposed<T>(T value, string typeName)
    {
        // A null reference here stands for a released instance, so callers pass the field they
        // clear on dispose rather than the object itself.
        if (value == null)
        {
            throw new ObjectDisposedException(typeName);
        }
    }
}
