/*
 * Contract for objects that accept a value assigned under a name.
 */
namespace UnifiedSDK.Core.RPC
{
    public interface IItem
    {
        void Assign(string name, object value);
    }
}
