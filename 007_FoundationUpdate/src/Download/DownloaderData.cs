/*
 * Immutable holder for one download target: the expected size, the update version and the single
 * URL to fetch it from.
 */
using System;

namespace Foundation.Update.Download
{
	internal sealed class DownloaderData
	{
		private readonly int _size;

		private readonly Version _version;

		private readonly Uri _uri;

		public int Size => this._size;

		public Version Version => this._version;

		public Uri Uri => this._uri;

		public DownloaderData(int size, Version version, Uri uri)
		{
			this._size = size;
			this._version = version;
			this._uri = uri;
		}
	}
}
