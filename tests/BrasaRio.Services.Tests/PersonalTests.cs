/*
 * Exercises the per-user services after connecting to a seeded server: favourites, recent
 * documents, subscriptions, shares and both preference stores. Each test resolves services through
 * Get, writes through them and reads the result back, either from a service listing or straight
 * from the server store's file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using BrasaRio.Services.Models;
using BrasaRio.Services.Models.Shares;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class PersonalTests : ServiceTestBase
	{
		[Fact]
		public async Task FavouritesAndRecentDocumentsFollowTheUser()
		{
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			var favourites = Get<IFavoritesService>();
			// The listing is expected to keep the order the items were added, folder first.
			await favourites.AddItems(new List<ObjectDescriptor> { D("/Contents/A/"), D("/Contents/A/x.txt") });
			Assert.Equal(new[] { "/Contents/A/", "/Contents/A/x.txt" }, (await favourites.List()).Select(f => f.Path.ToString()));
			// Rename changes only the display name; the path stays, so the renamed favourite is
			// still the last entry.
			await favourites.Rename(D("/Contents/A/x.txt"), "Letter");
			Assert.Equal("Letter", (await favourites.List()).Last().Name);
			await favourites.RemoveItems(new List<ObjectDescriptor> { D("/Contents/A/") });
			Assert.Equal("/Contents/A/x.txt", Assert.Single(await favourites.List()).Path.ToString());
			var recents = Get<IRecentDocumentsService>();
			await recents.Add(new List<ObjectDescriptor> { D("/Contents/A/x.txt") }, new Progress());
			// Recents are added asynchronously, so the test polls until the list fills instead of
			// asserting at once.
			await WaitFor(() => recents.List().Result.Count == 1);
			Assert.Equal("x.txt", (await recents.List()).Single().Name);
		}

		[Fact]
		public async Task FavouritesAndRecentDocumentsFollowARenamedFolder()
		{
			Seed("/Contents/A/x.txt", "x");
			Seed("/Contents/A/y.txt", "y");
			// The recents file already holds x.txt under the old folder, so the rename must
			// rewrite an existing entry.
			Seed("/Home/admin/.settings/recents.xml", "<recents><recent><title>x.txt</title><url>/Contents/A/x.txt</url></recent></recents>");
			await Connect();
			var favourites = Get<IFavoritesService>();
			await favourites.AddItems(new List<ObjectDescriptor> { D("/Contents/A/x.txt"), D("/Contents/A/y.txt") });
			await Get<IFoldersService>().Rename(D("/Contents/A/"), "B", new Progress());
			// Reads the favourites file directly from the server store; the wait ends once no
			// entry points into the old folder.
			await WaitFor(() => !File.ReadAllText(Server.Store.ContentFile(Server.Store.Get("/Home/admin/.settings/favourites.xml"), null)).Contains("/Contents/A/"));
			await WaitFor(() => Get<IRecentDocumentsService>().List().Result.Any(r => r.Path.ToString() == "/Contents/B/x.txt"));
		}

		[Fact]
		public async Task SubscriptionsAreSavedAndListed()
		{
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			var subscriptions = Get<ISubscriptionsService>();
			// Combined flags: two events plus recursion; Load must return exactly this
			// combination.
			var type = SubscriptionType.DocumentAdded | SubscriptionType.DocumentUpdated | SubscriptionType.NotifyRecursively;
			await subscriptions.Save(new List<Subscription> { new Subscription { ObjectDescriptor = D("/Contents/A/"), SubscriptionType = type } });
			Assert.Equal(type, await subscriptions.Load(D("/Contents/A/")));
			Assert.Equal("/Contents/A/", Assert.Single(await subscriptions.List()).Path.ToString());
			// Saving None for the same folder drops it from the list instead of keeping an empty
			// subscription.
			await subscriptions.Save(new List<Subscription> { new Subscription { ObjectDescriptor = D("/Contents/A/"), SubscriptionType = SubscriptionType.None } });
			Assert.Empty(await subscriptions.List());
		}

		[Fact]
		public async Task ShareIsCreatedListedChangedAndRemoved()
		{
			Seed("/Contents/A/x.txt", "x");
			await Connect();
			var shares = Get<ISharesService>();
			// Expiry is a week out; only its date part is compared below.
			var url = await shares.Create(new Share { Title = "For ACME", Recipient = "a@acme.test", ExpiryDate = DateTime.Today.AddDays(7), SharedObject = new SharedObjectDescriptor { Path = P("/Contents/A/") } });
			Assert.False(string.IsNullOrEmpty(url));
			var item = Assert.Single(await shares.List());
			Assert.Equal("For ACME", item.Title);
			Assert.Equal(DateTime.Today.AddDays(7), item.ExpiryDate.Date);
			// Loaded by the hash from the listing, not by the URL that Create returned.
			var share = await shares.Load(item.Hash);
			Assert.Equal("/Contents/A/", share.SharedObject.Path.ToString());
			share.Title = "For ACME legal";
			await shares.Save(share);
			Assert.Equal("For ACME legal", Assert.Single(await shares.List()).Title);
			await shares.Remove(share);
			Assert.Empty(await shares.List());
		}

		[Fact]
		public async Task PreferencesAreKeptBetweenLoads()
		{
			await Connect();
			var preferences = Get<IPreferencesService>();
			var loaded = await preferences.Load();
			// Ten is the value before any save.
			Assert.Equal(10, loaded.MaximumRecentDocuments);
			loaded.MaximumRecentDocuments = 3;
			await preferences.Save(loaded);
			// Read back through a newly requested service instance.
			Assert.Equal(3, (await Get<IPreferencesService>().Load()).MaximumRecentDocuments);
			var ui = Get<IUiPreferencesService>();
			await ui.SaveColumns(new Dictionary<string, double> { { "DAV:displayname", 120 } });
			// The 50 passed in is a default; the saved 120 must take its place.
			Assert.Equal(120, (await ui.LoadColumns(new Dictionary<string, double> { { "DAV:displayname", 50 } }))["DAV:displayname"]);
		}
	}
}
