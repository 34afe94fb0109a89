/*
 * Covariant read-only value source and a generic value-carrying event delegate.
 */
namespace UnifiedSDK.Tunnel.Model.Common
{
    interface IValueProvider<out T>
    {
        T Value { get; }
    }

    public delegate void ValueEventHandler<T>(object sender, ValueEventArgs<T> e);
}
