using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BrasaRio.Services.Abstracts;
using Xunit;

namespace BrasaRio.Services.Tests
{
	public class ConnectionTests : ServiceTestBase
	{
		[Fact]
		public async Task ConnectSignsInAndSyncsTheConfigurationFolders()
		{
			Server.Store.WriteContent(Server.Store.Add("/BrasaRioConfig/MetaTags/_Custom.xml", false, "admin"), System.Text.Encoding.UTF8.GetBytes("<metatags/>"));
			await Connect();
			var context = Get<IContext>();
			Assert.True(context.IsConnected);
			Assert.Equal("admin", context.UserName);
			Assert.True(context.IsAdmin);
			Assert.True(File.Exists(Local("/BrasaRioConfig/MetaTags/_Custom.xml")));
			Assert.True(await Get<IClientService>().CheckIfConnected());
			await Get<IClientService>().Disconnect();
			Assert.False(context.IsConnected);
		}
	}
}
