/*
 * Checks that encoding percent-escapes space, plus and hash in each segment, keeps the '/'
 * separators, and leaves the root as '/'.
 */
using BrasaRio.WebDavClient.Models;
using Xunit;

namespace BrasaRio.WebDavClient.Tests
{
	public class DavPathTests
	{
		[Fact]
		public void CreateEncodedPath_EscapesEachSegment()
		{
			var encoded = DavPath.CreateEncodedPath(new DavPath("/Contents/a b/c+d#1.txt"));

			Assert.Equal("/Contents/a%20b/c%2Bd%231.txt", encoded.GetValue());
			Assert.Equal("/", DavPath.CreateEncodedPath(DavPath.CreateRootPath()).ToString());
		}
	}
}
