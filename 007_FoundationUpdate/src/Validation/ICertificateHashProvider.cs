/*
 * Supplies a certificate hash as a string value.
 */
namespace Foundation.Update.Validation;

internal interface ICertificateHashProvider
{
    string Value { get; }
}
