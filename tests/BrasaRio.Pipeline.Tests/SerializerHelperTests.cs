/*
 * Round-trips lists of tags and item descriptors between the host and add-in SerializerHelper pair
 * in both directions, including null and empty lists.
 */
using System.Collections.Generic;
using Xunit;
using A = BrasaRio.Pipeline.AddInAdapters;
using H = BrasaRio.Pipeline.HostAdapters;

namespace BrasaRio.Pipeline.Tests
{
	public class SerializerHelperTests
	{
		[Fact]
		public void HostTags_ReachTheAddInWithTypeAndPickValues()
		{
			var sent = new List<HostViews.Models.Tag>
			{
				new HostViews.Models.Tag { Id = "7", Name = "status", Namespace = "ns", DisplayName = "Status", IsRequired = true, IsPicklist = true,
					Type = HostViews.Models.TagType.UserName, PickValues = new Dictionary<string, string> { { "Open", "o" } } }
			};

			// Serialised on the host side and read back on the add-in side. Exactly one tag must
			// arrive.
			var tag = Assert.Single(A.SerializerHelper<AddInViews.Models.Tag>.DeserializeList(H.SerializerHelper<HostViews.Models.Tag>.SerializeList(sent)));

			// The plain fields are compared together as a single tuple. Type and PickValues are
			// checked on their own below.
			Assert.Equal(("7", "status", "ns", "Status", true, true), (tag.Id, tag.Name, tag.Namespace, tag.DisplayName, tag.IsRequired, tag.IsPicklist));
			Assert.Equal(AddInViews.Models.TagType.UserName, tag.Type);
			Assert.Equal("o", tag.PickValues["Open"]);
		}

		[Fact]
		public void AddInItems_ReachTheHost()
		{
			// A NamedDescriptor is sent in the same list as a plain ItemDescriptor. Only the path
			// and the folder flag are expected to survive on the host side.
			var sent = new List<AddInViews.Models.ItemDescriptor> { new AddInViews.Models.NamedDescriptor("/Contents/a b", "a b", true), new AddInViews.Models.ItemDescriptor("/Contents/x.pdf", false) };

			var items = H.SerializerHelper<HostViews.Models.ItemDescriptor>.DeserializeList(A.SerializerHelper<AddInViews.Models.ItemDescriptor>.SerializeList(sent));

			Assert.Equal(new[] { ("/Contents/a b", true), ("/Contents/x.pdf", false) }, items.ConvertAll(i => (i.Path, i.IsFolder)));
		}

		[Fact]
		public void EmptyOrMissingList_ArrivesEmpty()
		{
			// A null list sent by the host arrives as an empty list, not as null.
			Assert.Empty(A.SerializerHelper<AddInViews.Models.Tag>.DeserializeList(H.SerializerHelper<HostViews.Models.Tag>.SerializeList(null)));
			Assert.Empty(H.SerializerHelper<HostViews.Models.ItemDescriptor>.DeserializeList(A.SerializerHelper<AddInViews.Models.ItemDescriptor>.SerializeList(new List<AddInViews.Models.ItemDescriptor>())));
		}
	}
}
