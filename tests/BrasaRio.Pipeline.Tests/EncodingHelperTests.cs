/*
 * Checks that EncodePath percent-escapes spaces and plus signs inside each path segment while
 * keeping the slashes, and that DecodePath reverses this.
 */
using BrasaRio.Utils;
using Xunit;

namespace BrasaRio.Pipeline.Tests
{
	public class EncodingHelperTests
	{
		[Fact]
		public void EncodePath_EscapesEachSegmentAndKeepsSeparators()
		{
			Assert.Equal("/Contents/a%20b/c%2Bd.txt", EncodingHelper.EncodePath("/Contents/a b/c+d.txt"));
			Assert.Equal("/Contents/a b/c+d.txt", EncodingHelper.DecodePath("/Contents/a%20b/c%2Bd.txt"));
		}
	}
}
