namespace Foundation.Update.Runner;

/// <summary>
/// Гуард инициализатора установки обновления
/// </summary>
public interface IUpdateRunnerGuard
{
    /// <summary>
    /// Истинно, если можно устанавливать обновление сейчас. Иначе ложно
    /// </summary>
    bool CanUpdate();
}
