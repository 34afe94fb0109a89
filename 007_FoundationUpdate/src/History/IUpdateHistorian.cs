/*
 * Reads and stores an update attempt record; reading may yield null.
 */
namespace Foundation.Update.History;

internal interface IUpdateHistorian
{
    UpdateAttempt? GetAttempt();

    void SaveAttempt(UpdateAttempt attempt);
}
