/*
 * Checks the list, side bar and shares comparers on folder-first ordering, and the list comparer
 * on sizes that do not fit in an Int32.
 */
using System.Collections.Generic;
using System.ComponentModel;
using BrasaRio.Client.Core.Concrete.Helpers;
using BrasaRio.Client.Core.Concrete.Helpers.LeftBar;
using BrasaRio.Client.Core.Models;
using BrasaRio.Client.Core.Models.Shares;
using BrasaRio.Services.Models.Tags;
using BrasaRio.WebDavClient.Models;
using Xunit;

namespace BrasaRio.Client.Core.Tests
{
	public class SortTests
	{
		[Fact]
		public void WithFoldersFirstAFolderComesBeforeADocumentThatSortsAheadOfItByName()
		{
			// Only the trailing slash of the path tells the folder from the document.
			var rows = new List<ListViewItemElement> { new ListViewItemElement("/Contents/a.txt"), new ListViewItemElement("/Contents/b/") };
			// With a null column and the final argument true, the folder b must come before a.txt,
			// although a.txt sorts first by name.
			rows.Sort(new ItemComparer<ListViewItemElement>(null, ListSortDirection.Ascending, true));
			Assert.Equal("b", rows[0].Name);

			var side = new List<ListViewItem> { new ListViewItem { Name = "a.txt", Path = new DavPath("/Contents/a.txt") }, new ListViewItem { Name = "b", Path = new DavPath("/Contents/b/") } };
			// The same two rows, a document and a folder, are given to each comparer, and each
			// must put b first.
			side.Sort(new LeftBarItemComparer<ListViewItem>(true));
			Assert.Equal("b", side[0].Name);

			var shares = new List<ShareListItem> { new ShareListItem { Title = "a.txt", Path = new DavPath("/Contents/a.txt") }, new ShareListItem { Title = "b", Path = new DavPath("/Contents/b/") } };
			shares.Sort(new SharesItemComparer<ShareListItem>(true));
			Assert.Equal("b", shares[0].Title);
		}

		[Fact]
		public void ASizePast2GbSortsAfterASmallOne()
		{
			var rows = new List<ListViewItemElement>
			{
				new ListViewItemElement("/Contents/big.iso") { Tags = new List<TagValue> { new TagValue { Id = "DAV:getcontentlength", Value = 3L << 30 } } },
				new ListViewItemElement("/Contents/small.txt") { Tags = new List<TagValue> { new TagValue { Id = "DAV:getcontentlength", Value = 4 } } }
			};
			rows.Sort(new ItemComparer<ListViewItemElement>("DAV:getcontentlength", ListSortDirection.Ascending, true));
			Assert.Equal("small.txt", rows[0].Name);
		}
	}
}
