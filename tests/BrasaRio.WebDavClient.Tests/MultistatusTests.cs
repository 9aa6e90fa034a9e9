/*
 * Parses a WebDAV multistatus body with PropertyFindHelper and checks the objects it yields. Hrefs
 * are URL-decoded into paths, a trailing slash marks a folder, and properties under a 200 status
 * become found properties with values. Those under a 404 status become missed properties.
 */
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.WebDavClient.Concrete.Internal;
using BrasaRio.WebDavClient.Models;
using Xunit;

namespace BrasaRio.WebDavClient.Tests
{
	public class MultistatusTests
	{
		[Fact]
		public async Task ReadFoundObjects_SortsPropertiesByStatusAndDecodesPaths()
		{
			const string multistatus =
				"<multistatus xmlns=\"DAV:\">" +
				"<response><href>/Contents/a%20b/</href>" +
				"<propstat><prop><displayname>a b</displayname></prop><status>HTTP/1.1 200 OK</status></propstat></response>" +
				"<response><href>/Contents/a%20b/c%2Bd.txt</href>" +
				"<propstat><prop><displayname>c+d.txt</displayname><checksum xmlns=\"BRASARIO:\">9e10</checksum></prop><status>HTTP/1.1 200 OK</status></propstat>" +
				"<propstat><prop><checked-out/><checked-out-user xmlns=\"BRASARIO:\"/></prop><status>HTTP/1.1 404 Not Found</status></propstat></response>" +
				"</multistatus>";

			var found = await new PropertyFindHelper().ReadFoundObjects(multistatus);

			Assert.Equal(2, found.Count);
			Assert.Equal(new DavPath("/Contents/a b/"), found[0].Path);
			Assert.Equal(FoundObjectType.Folder, found[0].Type);
			Assert.Empty(found[0].MissedProperties);
			var document = found[1];
			Assert.Equal(new DavPath("/Contents/a b/c+d.txt"), document.Path);
			Assert.Equal(FoundObjectType.Document, document.Type);
			// Found properties are identified by namespace plus name and kept in document order.
			Assert.Equal(new[] { "DAV:displayname=c+d.txt", "BRASARIO:checksum=9e10" }, document.FoundProperties.Select(p => p.Id + "=" + p.Value));
			// Each missed property keeps its own namespace, whether inherited from the default
			// DAV: namespace or declared on the element as checked-out-user is.
			Assert.Equal(new[] { "DAV:checked-out", "BRASARIO:checked-out-user" }, document.MissedProperties.Select(p => p.Namespace + p.Name));
		}
	}
}
