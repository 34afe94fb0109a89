/*
 * Decides whether a given update should be postponed.
 */
using Foundation.Update.Configuration;

namespace Foundation.Update;

internal interface IUpdatePostponer
{
    bool ShouldPostpone(IUpdateInfo updateInfo);
}
