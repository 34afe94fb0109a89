/*
 * Tells whether the operating system is supported for updating.
 */
namespace Foundation.Update.Validation;

internal interface ISystemUpdateValidator
{
    bool IsOsSupported();
}
