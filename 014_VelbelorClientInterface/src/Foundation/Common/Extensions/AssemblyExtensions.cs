// Written for the callers in 014 (no file held it): the assembly version with the given number of
// fields ("1.2.3.4" for 4).
using System.Reflection;

namespace Foundation.Common.Extensions
{
    public static class AssemblyExtensions
    {
        public static string GetAssemblyVersion(this Assembly assembly, int fieldCount) => assembly.GetName().Version.ToString(fieldCount);
    }
}
