/*
 * Exposes a static Initialize method that the attribute constructors call.
 */
namespace Velbelor.Client.Interface.Bootstrap
{
	internal class ModuleBootstrap
	{
		internal static void Initialize()
		{
		}

		private static bool initialized;
	}
}
