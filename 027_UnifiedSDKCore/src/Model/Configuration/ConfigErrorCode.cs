namespace UnifiedSDK.Core.Model.Configuration
{
    public enum ConfigErrorCode
    {
        /// <summary>
        /// Zero means no configuration error.
        /// </summary>
        None = 0,
        /// <summary>
        /// Will be returned when are not creating document explicitly in configuration Service.
        /// </summary>
        NotFound = 1,
        
        /// <summary>
        /// NotFound is the only code with a stated cause; the others cover failures that are not
        /// classified further.
        /// </summary>
        InternalError = 2,
        
        Unknown = 3
    }
}
