/*
 * Supplies a default endpoint address, operation timeout and WCF binding.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Foundation.Rpc;

public interface IRpcConfiguration
{
  EndpointAddress DefaultEndpointAddress { get; }

  TimeSpan DefaultOperationTimeout { get; }

  Binding DefaultBinding { get; }
}
