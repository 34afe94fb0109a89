/*
 * Base contract whose SubscribeToEvents starts a session and UnsubscribeFromEvents ends it; both
 * may fault with GenericOperationFault.
 */
using System.ServiceModel;

namespace Foundation.Rpc;

[ServiceContract]
public interface IChannel
{
  [OperationContract(IsInitiating = true)]
  [FaultContract(typeof (GenericOperationFault))]
  void SubscribeToEvents();

  [OperationContract(IsTerminating = true)]
  [FaultContract(typeof (GenericOperationFault))]
  void UnsubscribeFromEvents();
}
