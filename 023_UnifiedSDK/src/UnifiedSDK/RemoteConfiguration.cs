/*
 * Wraps one configuration string in a record, so two instances are equal when their strings are
 * equal; the constructor stores it and Deconstruct hands it back for positional patterns.
 */
namespace UnifiedSDK
{
    namespace Tunnel
    {
        namespace Model
        {
            namespace Configuration
            {
                namespace ConfigApiService
                {
                    public record RemoteConfiguration
                    {
                        /// <summary>
                        /// Settable after construction, so reassigning it also changes the
                        /// instance's equality and hash code.
                        /// </summary>
                        public string Configuration { get; set; }

                        public RemoteConfiguration(string Configuration)
                        {
                            this.Configuration = Configuration;
                        }

                        public void Deconstruct(out string Configuration)
                        {
                            Configuration = this.Configuration;
                        }
                    }
                }
            }
        }
    }
}
