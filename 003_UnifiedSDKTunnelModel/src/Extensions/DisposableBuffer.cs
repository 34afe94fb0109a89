/*
 * Wraps an array rented from ArrayPool<T>.Shared in a struct, so a using block returns the array
 * to the pool on Dispose. The pool may hand back a longer array than requested, so Length reports
 * the array's size, not minimumLength. Equality is by array reference.
 */
using System;
using System.Buffers;

namespace UnifiedSDK.Tunnel.Model.Extensions
{
    internal static class DisposableBuffer
    {
        /// <summary>
        /// Rents an array of at least the given minimum length (pooling is implementation-specified).
        /// </summary>
        internal static DisposableBuffer<T> Rent<T>(int minimumLength) => new(minimumLength);
    }

    internal readonly struct DisposableBuffer<T> : IEquatable<DisposableBuffer<T>>, IDisposable
    {
        /// <summary>
        /// The rent happens here, so each constructed value owns one pooled array until disposed.
        /// </summary>
        internal DisposableBuffer(int minimumLength) => Buffer = ArrayPool<T>.Shared.Rent(minimumLength);

        public T[] Buffer { get; }

        public int Length => Buffer.Length;

        public static implicit operator T[](DisposableBuffer<T> buffer) => buffer.FromDisposableBuffer();

        public static bool operator ==(in DisposableBuffer<T> left, in DisposableBuffer<T> right) => left.Equals(right);

        public static bool operator !=(in DisposableBuffer<T> left, in DisposableBuffer<T> right) => !left.Equals(right);

        /// <summary>
        /// object.Equals on arrays is reference equality, so two wrappers are equal only when they
        /// hold the same rented array.
        /// </summary>
        public bool Equals(DisposableBuffer<T> other) => Equals(Buffer, other.Buffer);

        public override bool Equals(object? obj)
        {
            if (obj is DisposableBuffer<T> buffer)
            {
                return Equals(buffer);
            }

            return false;
        }

        public override int GetHashCode() => Buffer.GetHashCode();

        /// <summary>
        /// All copies of the struct share the same Buffer, so disposing any copy returns that one
        /// array to the pool.
        /// </summary>
        public void Dispose() => ArrayPool<T>.Shared.Return(Buffer);

        public T[] FromDisposableBuffer() => Buffer;
    }
}
