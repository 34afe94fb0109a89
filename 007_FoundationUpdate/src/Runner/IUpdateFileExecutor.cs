using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Update.Runner;

/// <summary>
/// Исполнитель установщика обновлений
/// </summary>
public interface IUpdateFileExecutor
{
    /// <summary>
    /// Запускает файл обновления
    /// </summary>
    Task RunUpdate(string updateExecutableFileName, CancellationToken token);
}
