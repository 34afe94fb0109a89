using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Foundation.Rpc;

/// <summary>
/// Supplies the ServiceKnownType lists of the channels: every DataContract in the loaded assemblies
/// that derives from the message base types.
/// </summary>
public static class KnownTypesHelper
{
  public static IEnumerable<Type> EnumerateCallbackKnownTypes(ICustomAttributeProvider provider)
  {
    return EnumerateKnownTypes(typeof (Callback));
  }

  public static IEnumerable<Type> EnumerateCommandQueryKnownTypes(ICustomAttributeProvider provider)
  {
    return EnumerateKnownTypes(typeof (Command), typeof (Query), typeof (Response));
  }

  private static IEnumerable<Type> EnumerateKnownTypes(params Type[] baseTypes)
  {
    return AppDomain.CurrentDomain.GetAssemblies()
      .SelectMany(GetTypes)
      .Where(type => !type.IsAbstract && type.IsDefined(typeof (DataContractAttribute), false))
      .Where(type => baseTypes.Any(baseType => baseType.IsAssignableFrom(type)))
      .ToArray();
  }

  private static IEnumerable<Type> GetTypes(Assembly assembly)
  {
    try
    {
      return assembly.GetTypes();
    }
    catch (ReflectionTypeLoadException e)
    {
      // Types that cannot be loaded cannot be sent either.
      return e.Types.OfType<Type>();
    }
  }
}
