/*
 * One-way contract through which the service pushes Callback objects to clients.
 */
using System.ServiceModel;

namespace Foundation.Rpc;

[ServiceContract]
[ServiceKnownType("EnumerateCallbackKnownTypes", typeof (KnownTypesHelper))]
public interface ICallbackChannel
{
  [OperationContract(IsOneWay = true)]
  void SendCallback(Callback callback);
}
