/*
 * Shows and closes an update notification.
 */
namespace Foundation.Update;

public interface IUpdateNotificator
{
    void CloseNotification();

    void ShowNotification();
}
