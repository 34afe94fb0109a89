/*
 * Maps a full update config to its check settings, which may be null.
 */
namespace Foundation.Update.Configuration;

internal interface IUpdateCheckConfigProvider
{
    UpdateCheckConfig? GetConfig(UpdateConfig config);
}
