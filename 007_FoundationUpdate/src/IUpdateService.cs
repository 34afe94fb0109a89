/*
 * Public entry point to initialize updating and to start a critical update check.
 */
namespace Foundation.Update;

public interface IUpdateService
{
    void Initialize();

    void CheckForCriticalUpdate();
}
