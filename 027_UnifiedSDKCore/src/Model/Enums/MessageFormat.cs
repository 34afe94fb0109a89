/*
 * Names two message formats; XML, being zero, is the default value.
 */
namespace UnifiedSDK.Core.Model.Enums
{
    public enum MessageFormat
    {
        XML,
        JSON
    }
}
