/*
 * Wraps the request content before passing the request on, and replaces the response content
 * afterwards, so bytes are counted as the body is serialized and as the caller reads the response.
 * Both wrappers count through a ProgressStream with its own total, so each request and each
 * direction starts from zero. Send events fire during base.SendAsync, while receive events fire
 * only as the caller reads the new response stream, on whichever thread does the read.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Concrete.Extensions;

namespace BrasaRio.WebDavClient.Concrete.Progress
{
	/// <summary>
	/// Counts request and response body bytes as they pass. Each event's sender is the
	/// HttpRequestMessage, so a handler can find what travels with the request.
	/// </summary>
	internal class ProgressMessageHandler : DelegatingHandler
	{
		public ProgressMessageHandler(HttpMessageHandler innerHandler)
			: base(innerHandler)
		{
		}

		public event EventHandler<HttpProgressEventArgs> HttpSendProgress;
		public event EventHandler<HttpProgressEventArgs> HttpReceiveProgress;

		protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
		{
			if (request.Content != null)
			{
				// The wrapper owns the original content and disposes it along with itself; the
				// lambda captures request so it can be the event sender.
				request.Content = new ProgressContent(request.Content, bytes => HttpSendProgress?.Invoke(request, new HttpProgressEventArgs(bytes)));
			}
			HttpResponseMessage response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
			if (response.Content != null)
			{
				// The replacement StreamContent reads through ProgressStream, so nothing is
				// counted until someone reads the response body.
				Stream body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
				var content = new StreamContent(new ProgressStream(body, bytes => HttpReceiveProgress?.Invoke(request, new HttpProgressEventArgs(bytes))));
				// Copying the headers keeps Content-Type and the length on the replacement
				// content.
				response.Content.Headers.CopyTo(content.Headers);
				response.Content = content;
			}
			return response;
		}

		private class ProgressContent : HttpContent
		{
			private readonly HttpContent inner;
			private readonly Action<long> report;

			public ProgressContent(HttpContent inner, Action<long> report)
			{
				this.inner = inner;
				this.report = report;
				// Copied at construction so the wrapped request still carries the original content
				// headers.
				inner.Headers.CopyTo(Headers);
			}

			protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
			{
				return inner.CopyToAsync(new ProgressStream(stream, report));
			}

			/// <summary>
			/// Reports the inner length when known; otherwise returns -1 and false, and the length
			/// is then left undetermined.
			/// </summary>
			protected override bool TryComputeLength(out long length)
			{
				long? contentLength = inner.Headers.ContentLength;
				length = contentLength ?? -1;
				return contentLength.HasValue;
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					inner.Dispose();
				}
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Passes reads and writes to the wrapped stream and reports the running total after each.
		/// Disposing it disposes the wrapped stream.
		/// </summary>
		private class ProgressStream : Stream
		{
			private readonly Stream inner;
			private readonly Action<long> report;
			private long transferred;

			public ProgressStream(Stream inner, Action<long> report)
			{
				this.inner = inner;
				this.report = report;
			}

			public override bool CanRead => inner.CanRead;
			/// <summary>
			/// Seeking and setting Position are refused, so the running total cannot drift from the
			/// bytes actually passed, while Length still forwards.
			/// </summary>
			public override bool CanSeek => false;
			public override bool CanWrite => inner.CanWrite;
			public override long Length => inner.Length;

			public override long Position
			{
				get { return inner.Position; }
				set { throw new NotSupportedException(); }
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				return Count(inner.Read(buffer, offset, count));
			}

			public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
			{
				return Count(await inner.ReadAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false));
			}

			/// <summary>
			/// Writes count the requested count only after the inner write returns, while reads
			/// count what the inner read actually returned.
			/// </summary>
			public override void Write(byte[] buffer, int offset, int count)
			{
				inner.Write(buffer, offset, count);
				Count(count);
			}

			public override async Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
			{
				await inner.WriteAsync(buffer, offset, count, cancellationToken).ConfigureAwait(false);
				Count(count);
			}

			public override void Flush() => inner.Flush();
			public override Task FlushAsync(CancellationToken cancellationToken) => inner.FlushAsync(cancellationToken);
			public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
			public override void SetLength(long value) => throw new NotSupportedException();

			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					inner.Dispose();
				}
				base.Dispose(disposing);
			}

			/// <summary>
			/// Reads of 4096, 4096, 1000 and then 0 report 4096, 8192 and 9192; the final 0 at end
			/// of stream reports nothing.
			/// </summary>
			private int Count(int bytes)
			{
				if (bytes > 0)
				{
					transferred += bytes;
					report(transferred);
				}
				return bytes;
			}
		}
	}
}
