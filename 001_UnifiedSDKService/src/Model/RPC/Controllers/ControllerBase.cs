/*
 * Provides the shared error boundary for RPC controllers. Execute runs a procedure delegate and
 * turns any exception it throws into a response object of the requested type, so the exception
 * does not reach the caller. Each caught exception type is logged and mapped to a ResponseResult
 * and message. When the response is a ServiceMethodResponse, it also gets a ServiceError category.
 * Derived controllers pass their logger to the constructor and supply their own response item
 * through CreateResponseItem.
 */
using Microsoft.Extensions.Logging;
using Backend.UserApi.Model.Exceptions;
using UnifiedSDK.Core.Model.Enums;
using UnifiedSDK.Core.RPC;
using UnifiedSDK.Tunnel.Model.Exceptions;

namespace UnifiedSDK.Service.Model.RPC.Controllers
{
    internal abstract class ControllerBase : IController
    {
        protected ControllerBase(ILogger logger)
        {
            Logger = logger;
        }

        /// <summary>
        /// Logger used by Execute for every caught exception.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// returnType must be MethodResponse or a subclass with a public parameterless constructor.
        /// Activator.CreateInstance builds the error response, and with any other type the as-cast
        /// gives null, so the method! dereference throws from inside the catch block.
        /// </summary>
        public object Execute(Type returnType, Func<object> function)
        {
            try
            {
                return function.Invoke();
            }
            catch (ArgumentException e)
            {
                // This also catches derived types such as ArgumentNullException, which become
                // Invalid results tagged BadRequest.
                Logger.LogError(e, "Failed with invalid arguments.");

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                method!.Message = e.Message;
                method!.Result = ResponseResult.Invalid;
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.BadRequest;
                }
                return method;
            }
            catch (AggregateUriValidationException e)
            {
                Logger.LogError(e, "Failed with uri validation error.");

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                // Each inner validation failure adds one line, e.g. two rejected URIs give
                // "msg1\r\nmsg2", reported as InvalidUri.
                method!.Message = string.Join("\r\n", e.InnerExceptions.Select(_ => _.Message));
                method!.Result = ResponseResult.InvalidUri;
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.BadRequest;
                }
                return method;
            }
            catch (UriFormatException e)
            {
                Logger.LogError(e, "Failed with uri validation error.");

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                method!.Message = e.Message;
                method!.Result = ResponseResult.InvalidUri;
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.BadRequest;
                }
                return method;
            }
            catch (BackendRequestException e)
            {
                Logger.LogError(e, e.Message);

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                method!.Message = e.Message;
                // The result code is taken from the exception itself rather than a fixed value, so
                // a backend failure keeps its own ResponseResult.
                method!.Result = e.Result;
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.BackendApiException;
                }
                return method;
            }
            catch (NotSupportedException e)
            {
                Logger.LogError(e, e.Message);

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                method!.Message = e.Message;
                method!.Result = ResponseResult.Error;
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.NotSupported;
                }
                return method;
            }
            catch (NotInitializedException e)
            {
                Logger.LogError(e, e.Message);

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                // Copies the shared NotInitialized response into the new instance, so this path
                // gives what controllers return when they find the SDK not initialized.
                method!.CopyFrom(MethodResponse.NotInitialized);
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.ServiceNotInitialized;
                }
                return method;
            }
            catch (AggregateException e)
            {
                // A non-empty aggregate reports all inner messages joined by CRLF. Otherwise the
                // InnerException chain is walked down to its deepest exception, whose message is
                // used.
                if (e.InnerExceptions.Count > 0)
                {
                    Logger.LogError(e, e.Message);

                    var method = Activator.CreateInstance(returnType) as MethodResponse;
                    method!.Message = string.Join("\r\n", e.InnerExceptions.Select(_ => _.Message));
                    method!.Result = ResponseResult.Error;
                    if (method is ServiceMethodResponse serviceMethod)
                    {
                        serviceMethod.ServiceError = ServiceError.UnknownProblem;
                    }
                    return method;
                }
                else
                {
                    // The walk starts from the aggregate itself, so with no inner exception the
                    // aggregate's own message is reported.
                    Exception exception = e;
                    while (exception.InnerException != null)
                    {
                        exception = exception.InnerException;
                    }

                    Logger.LogError(exception, exception.Message);

                    var method = Activator.CreateInstance(returnType) as MethodResponse;
                    method!.Message = exception.Message;
                    method!.Result = ResponseResult.Error;
                    if (method is ServiceMethodResponse serviceMethod)
                    {
                        serviceMethod.ServiceError = ServiceError.UnknownProblem;
                    }
                    return method;
                }
            }
            catch (Exception e)
            {
                // Any exception not matched by an earlier clause ends here as a generic Error with
                // UnknownProblem.
                Logger.LogError(e, e.Message);

                var method = Activator.CreateInstance(returnType) as MethodResponse;
                method!.Message = e.Message;
                method!.Result = ResponseResult.Error;
                if (method is ServiceMethodResponse serviceMethod)
                {
                    serviceMethod.ServiceError = ServiceError.UnknownProblem;
                }
                return method;
            }
        }

        /// <summary>
        /// Each controller returns a new instance of its own response item type.
        /// </summary>
        public abstract IItem CreateResponseItem();
    }
}
