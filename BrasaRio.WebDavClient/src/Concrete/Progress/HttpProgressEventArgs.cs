using System;

namespace BrasaRio.WebDavClient.Concrete.Progress
{
	/// <summary>
	/// BytesTransferred is the running total of body bytes sent or received for one request.
	/// </summary>
	internal class HttpProgressEventArgs : EventArgs
	{
		public HttpProgressEventArgs(long bytesTransferred)
		{
			BytesTransferred = bytesTransferred;
		}

		public long BytesTransferred { get; }
	}
}
