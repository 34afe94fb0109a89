/*
 * Provides a static Initialize method whose body is empty, doing nothing.
 */
namespace Internal
{
	internal class ModuleInitializer
	{
		private static bool initialized;

		internal static void Initialize()
		{
		}
	}
}
