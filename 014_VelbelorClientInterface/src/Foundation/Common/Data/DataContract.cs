// Written for the callers in 014 (no file held it): creates an instance of a data interface (the
// tracking events are interfaces with get/set properties). Each instance keeps its property values
// in a dictionary behind a Castle DynamicProxy.
using System.Collections.Generic;
using Castle.DynamicProxy;

namespace Foundation.Common.Data
{
    public static class DataContract
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        public static TInterface Create<TInterface>()
            where TInterface : class
        {
            return Generator.CreateInterfaceProxyWithoutTarget<TInterface>(new PropertyBagInterceptor());
        }

        private sealed class PropertyBagInterceptor : IInterceptor
        {
            private readonly Dictionary<string, object> values = new Dictionary<string, object>();

            public void Intercept(IInvocation invocation)
            {
                string name = invocation.Method.Name;

                if (name.StartsWith("set_", System.StringComparison.Ordinal))
                {
                    values[name.Substring(4)] = invocation.Arguments[0];
                }
                else if (name.StartsWith("get_", System.StringComparison.Ordinal))
                {
                    invocation.ReturnValue = values.TryGetValue(name.Substring(4), out object value)
                        ? value
                        : (invocation.Method.ReturnType.IsValueType ? System.Activator.CreateInstance(invocation.Method.ReturnType) : null);
                }
            }
        }
    }
}
