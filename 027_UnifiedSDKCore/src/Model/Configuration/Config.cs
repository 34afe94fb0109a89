/*
 * Plain serializable record for one configuration entry: its name, metadata and string value, plus
 * an error code and error message that sit beside them. Every property reads and writes its
 * backing field directly. There is no validation, so any value, including null, is stored as
 * given. The [Serializable] attribute lets serializers that honour it persist the private fields.
 */
namespace UnifiedSDK.Core.Model.Configuration
{
    [System.Serializable]
    public class Config
    {
        private string _name;
        private ConfigMetadata _metadata;
        private string _value;
        /// <summary>
        /// Starts at the enum's default value until a caller sets it.
        /// </summary>
        private ConfigErrorCode _errorCode;
        private string _errorMessage;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public ConfigMetadata Metadata
        {
            get
            {
                return _metadata;
            }
            set
            {
                _metadata = value;
            }
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
            }
        }

        public ConfigErrorCode ErrorCode
        {
            get
            {
                return _errorCode;
            }
            set
            {
                _errorCode = value;
            }
        }

        public string ErrorMessage
        {
            get
            {
                return _errorMessage;
            }
            set
            {
                _errorMessage = value;
            }
        }
    }
}
