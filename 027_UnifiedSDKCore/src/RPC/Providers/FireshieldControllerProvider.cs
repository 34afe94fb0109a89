/*
 * Wraps each Fireshield operation as one request sent over a shared controller provider. Every
 * method nests a FireshieldRequest with a single field set inside a RootRequest and passes it to
 * SendMessageAsync. It then returns the field of the reply's Fireshield part that has the same
 * name as the field it set. Operations without input send an EmptyRequest, while the others place
 * the caller's request object into their field. Each call logs its own method name at debug level
 * before sending, and the class keeps no state beyond the provider and logger it is given.
 */
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using UnifiedSDK.Core.RPC.Fireshield;

namespace UnifiedSDK.Core.RPC.Providers
{
    /// <summary>
    /// Sends Fireshield RPC requests through the controller provider.
    /// </summary>
    internal class FireshieldControllerProvider
    {
        /// <summary>
        /// All requests go through this one provider; the class has no transport of its own.
        /// </summary>
        private readonly ControllerProvider _provider;
        /// <summary>
        /// May be null; every log call uses ?. so a missing logger only skips logging.
        /// </summary>
        private readonly ILogger? _logger;

        internal FireshieldControllerProvider(ControllerProvider provider, ILogger? logger)
        {
            _provider = provider;
            _logger = logger;
        }

        internal async Task<MethodResponse?> EnableFireshieldAsync()
        {
            _logger?.LogDebug($"{nameof(EnableFireshieldAsync)}");
            // ConfigureAwait(false) lets the continuation resume on any thread rather than the
            // caller's context; the reply's Enable field is the result, and a null there is
            // returned as null.
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    Enable = new EmptyRequest()
                }
            }).ConfigureAwait(false)).Fireshield.Enable;
        }

        /// <summary>
        /// Mirrors EnableFireshieldAsync, with Disable set in the request and read back from the
        /// reply.
        /// </summary>
        internal async Task<MethodResponse?> DisableFireshieldAsync()
        {
            _logger?.LogDebug($"{nameof(DisableFireshieldAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    Disable = new EmptyRequest()
                }
            }).ConfigureAwait(false)).Fireshield.Disable;
        }

        /// <summary>
        /// The only method here whose result type is not MethodResponse; it returns the reply's
        /// config response.
        /// </summary>
        internal async Task<GetCurrentFireshieldConfigResponse?> GetCurrentFireshieldConfigAsync()
        {
            _logger?.LogDebug($"{nameof(GetCurrentFireshieldConfigAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    GetCurrentFireshieldConfig = new EmptyRequest()
                }
            }).ConfigureAwait(false)).Fireshield.GetCurrentFireshieldConfig;
        }

        /// <summary>
        /// Only the method name is logged, never the contents of the caller's request.
        /// </summary>
        internal async Task<MethodResponse?> ApplyCustomFireshieldConfigAsync(ApplyCustomFireshieldConfigRequest request)
        {
            _logger?.LogDebug($"{nameof(ApplyCustomFireshieldConfigAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    ApplyCustomFireshieldConfig = request
                }
            }).ConfigureAwait(false)).Fireshield.ApplyCustomFireshieldConfig;
        }

        /// <summary>
        /// Follows the same pattern as ApplyCustomFireshieldConfigAsync, using the
        /// BuildFireshieldConfig field for both send and reply.
        /// </summary>
        internal async Task<MethodResponse?> BuildFireshieldConfigAsync(BuildFireshieldConfigRequest request)
        {
            _logger?.LogDebug($"{nameof(BuildFireshieldConfigAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    BuildFireshieldConfig = request
                }
            }).ConfigureAwait(false)).Fireshield.BuildFireshieldConfig;
        }

        /// <summary>
        /// The caller's request goes under CreateCategoriesFile, and the reply field of that name
        /// is returned.
        /// </summary>
        internal async Task<MethodResponse?> CreateCategoriesFileAsync(CreateCategoriesFileRequest request)
        {
            _logger?.LogDebug($"{nameof(CreateCategoriesFileAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    CreateCategoriesFile = request
                }
            }).ConfigureAwait(false)).Fireshield.CreateCategoriesFile;
        }

        /// <summary>
        /// Uses CreateCategoryRulesFile in both request and reply, separate from the categories
        /// file call above.
        /// </summary>
        internal async Task<MethodResponse?> CreateCategoryRulesFileAsync(CreateCategoryRulesFileRequest request)
        {
            _logger?.LogDebug($"{nameof(CreateCategoryRulesFileAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    CreateCategoryRulesFile = request
                }
            }).ConfigureAwait(false)).Fireshield.CreateCategoryRulesFile;
        }

        /// <summary>
        /// Like enable and disable, it carries no input and sends an EmptyRequest under
        /// DeleteFireshieldConfig.
        /// </summary>
        internal async Task<MethodResponse?> DeleteFireshieldConfigAsync()
        {
            _logger?.LogDebug($"{nameof(DeleteFireshieldConfigAsync)}");
            return (await _provider.SendMessageAsync(new RootRequest
            {
                Fireshield = new FireshieldRequest
                {
                    DeleteFireshieldConfig = new EmptyRequest()
                }
            }).ConfigureAwait(false)).Fireshield.DeleteFireshieldConfig;
        }
    }
}
