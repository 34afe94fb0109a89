/*
 * Marks methods, such as the controller actions, as procedures. The parameterless form leaves
 * Alias null, and the other form stores the given alias.
 */
namespace UnifiedSDK.Service.Model.RPC
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ProcedureAttribute : Attribute
    {
        public ProcedureAttribute()
        {
        }

        public ProcedureAttribute(string alias)
        {
            Alias = alias;
        }

        public string? Alias { get; }
    }
}
