using System;

namespace Foundation.Update.Runner;

/// <summary>
/// Триггер инициализатора обновлений
/// </summary>
public interface IUpdateRunnerTrigger
{
    /// <summary>
    /// Возникает, когда установка обновления разрешена
    /// </summary>
    event EventHandler? UpdateTriggered;
}
