/*
 * Session-required contract that sends queries for a Response and commands without one, in
 * blocking and Task forms, and calls clients back through ICallbackChannel.
 */
using System.ServiceModel;
using System.Threading.Tasks;

namespace Foundation.Rpc;

[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof (ICallbackChannel))]
[ServiceKnownType("EnumerateCommandQueryKnownTypes", typeof (KnownTypesHelper))]
public interface ICommandQueryChannel : IChannel
{
  [OperationContract]
  [FaultContract(typeof (GenericOperationFault))]
  Response SendQuery(Query query);

  /// <summary>
  /// The explicit Name keeps this a separate wire operation rather than the async form of
  /// SendQuery.
  /// </summary>
  [OperationContract(Name = "SendQueryAsync")]
  [FaultContract(typeof (GenericOperationFault))]
  Task<Response> SendQueryAsync(Query query);

  [OperationContract]
  [FaultContract(typeof (GenericOperationFault))]
  void Execute(Command command);

  [OperationContract(Name = "ExecuteAsync")]
  [FaultContract(typeof (GenericOperationFault))]
  Task ExecuteAsync(Command command);
}
