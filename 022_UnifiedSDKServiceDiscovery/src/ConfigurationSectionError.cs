namespace UnifiedSDK.ServiceDiscovery
{
    public enum ConfigurationSectionError
    {
        /// <summary>
        /// None is the default value, so an unset error field reads as no error.
        /// </summary>
        None,
        NotFound,
        VersionNotFound,
        InternalError,
        /// <summary>
        /// The answer for the section could not be read.
        /// </summary>
        InvalidBackendResponse,
        Other
    }
}
