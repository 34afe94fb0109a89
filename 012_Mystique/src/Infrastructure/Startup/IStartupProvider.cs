using System.Threading.Tasks;

namespace Mystique.Infrastructure.Startup
{
	/// <summary>
	/// Whether the application starts when the user signs in to Windows.
	/// </summary>
	public interface IStartupProvider
	{
		bool ReadStartupSetting();

		Task AddToStartupAsync();

		Task RemoveFromStartupAsync();
	}
}
