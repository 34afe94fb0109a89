/*
 * Immutable pair of byte counters for one RAS connection, filled by
 * Connection.GetConnectionStatistics.
 */
namespace UnifiedSDK.Tunnel.Model.Tunnel.IpSec.Ras
{
	internal readonly struct ConnectionStatistics
	{
		public ConnectionStatistics(long bytesReceived, long bytesTransmitted)
		{
			BytesReceived = bytesReceived;
			BytesTransmitted = bytesTransmitted;
		}

		public long BytesReceived { get; }


		public long BytesTransmitted { get; }

	}
}
