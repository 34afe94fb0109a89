namespace Foundation.Update.Download;

/// <summary>
/// Гуард скачивания обновлений
/// </summary>
public interface IUpdateDownloaderGuard
{
    /// <summary>
    /// Истинно, если можно скачивать обновление сейчас. Иначе ложно
    /// </summary>
    bool CanDownload();
}
